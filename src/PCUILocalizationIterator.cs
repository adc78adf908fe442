/*
 * Steps through every localization term key, showing one translated term per frame in each of four
 * text fields. Each field walks its own quarter of the key list in parallel. Awake splits the list
 * by integer division and builds the chunk labels. Update advances all four indices by one per
 * frame and shows the current indices and overall progress until frames passes chunkSize.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using I2.Loc;
using PC.Extensions;

public class PCUILocalizationIterator : MonoBehaviour
{
	[SerializeField]
	private TextMeshProUGUI Text1;	
	
	[SerializeField]
	private TextMeshProUGUI Text2;	
	
	[SerializeField]
	private TextMeshProUGUI Text3;	
	
	[SerializeField]
	private TextMeshProUGUI Text4;

	[SerializeField]
	private TextMeshProUGUI Chunk1;	
	
	[SerializeField]
	private TextMeshProUGUI Chunk2;	
	
	[SerializeField]
	private TextMeshProUGUI Chunk3;	
	
	[SerializeField]
	private TextMeshProUGUI Chunk4;
	
	[SerializeField]
	private TextMeshProUGUI KeysCount;
	
	[SerializeField]
	private TextMeshProUGUI Progress;
	
	[SerializeField]
	private Image ProgressImage;
	
	private System.Collections.Generic.IList<string> AllKeys;

	int listMax;
	int frames = 0;
	int chunkSize;
	
	int iter1 = 0;
	int iter2;
	int iter3;
	int iter4;

	string iter1start;
	string iter2start;
	string iter3start;
	string iter4start;


	private void Awake()
	{
		AllKeys = LocalizationManager.GetTermsList();
		listMax = AllKeys.Count;
		// Example: 10 keys gives chunkSize 2 and start indices 0, 2, 4 and 6; the remainder of the
		// division is not given a chunk of its own.
		chunkSize = listMax / 4;
		iter2 = iter1 + chunkSize;
		iter3 = iter2 + chunkSize;
		iter4 = iter3 + chunkSize;

		iter1start = "Start index: " + iter1 + "\nEnd index: ";
		iter2start = "Start index: " + iter2 + "\nEnd index: ";
		iter3start = "Start index: " + iter3 + "\nEnd index: ";
		iter4start = "Start index: " + iter4 + "\nEnd index: ";

		KeysCount.text = "Keys Count: " + listMax;
	}

	void Update()
	{
		// Update does work while frames is 0 through chunkSize, so each chunk shows chunkSize + 1
		// keys.
		if (frames > chunkSize)
			return;

		Text1.text = AllKeys[iter1].GetTranslationFromId();
		Text2.text = AllKeys[iter2].GetTranslationFromId();
		Text3.text = AllKeys[iter3].GetTranslationFromId();

		// The fourth index can reach listMax; with 8 keys it runs 6, 7 and 8, and at 8 Text4 keeps
		// its previous text.
		if (iter4 < listMax)
		{
			Text4.text = AllKeys[iter4].GetTranslationFromId();
		}


		Chunk1.text = iter1start + iter1;
		Chunk2.text = iter2start + iter2;
		Chunk3.text = iter3start + iter3;
		Chunk4.text = iter4start + iter4;

		// Goes from 0 to 1, reaching 100% on the last working frame, where frames equals
		// chunkSize.
		var progress = (float)frames / chunkSize;
		Progress.text = (progress * 100).ToString("0.0") + "%";
		ProgressImage.fillAmount = progress;
		iter1 += 1;
		iter2 += 1;
		iter3 += 1;
		iter4 += 1;
		frames += 1;
	}
}
