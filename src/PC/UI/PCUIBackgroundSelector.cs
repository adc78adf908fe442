/*
 * Shows a randomly chosen sprite on an Image each time the component is enabled. The sprite is
 * loaded through a VMResourceObject with this component as the loading source, and released when
 * it is replaced or the component is disabled. CurrentlyLoadedObject tracks which pool entry is
 * held. SetResourcesImagesList can rebuild the pool from the files in a folder that match a search
 * pattern.
 */
using System.Collections.Generic;
using System.IO;
using PC;
using VM;
using UnityEngine;
using UnityEngine.UI;

namespace PC.UI {
    public class PCUIBackgroundSelector : MonoBehaviour {
        [SerializeField] private List<VMResourceObject> BackgroundImagesPool = new List<VMResourceObject>();
        [SerializeField] private Image BackgroundImage;
        [SerializeField] private string ImagesResourcesPath = "Assets/UI/DynamicallyLoadedGraphics/Resources/LoadingScreenBackgroundImages";
        [SerializeField] private string ImagesResourcesSearchPattern = "*.png";

        private VMResourceObject CurrentlyLoadedObject;
        
        private void SetResourcesImagesList() {
            // The pool is cleared first, so a rebuild replaces its entries instead of appending
            // duplicates.
            BackgroundImagesPool.Clear();
            string[] filePaths = Directory.GetFiles(ImagesResourcesPath,ImagesResourcesSearchPattern);
            for(int i = 0 ; i < filePaths.Length; ++i){
                string fileName = Path.GetFileName(filePaths[i]);
                // Each entry's path is the folder, then "/", then the file name, so "Dir" and
                // "a.png" give "Dir/a.png". When ImagesResourcesPath.IsNullOrEmpty() holds, the
                // path is just the file name.
                VMResourceObject resourceObject = new VMResourceObject($"{(ImagesResourcesPath.IsNullOrEmpty() ? "" : ImagesResourcesPath+"/")}{fileName}");
                BackgroundImagesPool.Add(resourceObject);
            }
        }
        
        private void RollAndSetLoadingBackground() {
            // The held image is released before a new one is picked, and this component is passed
            // as the source to both the load and release calls.
            ReleaseBackgroundImageResource(CurrentlyLoadedObject, this);
            // Random.Range with int arguments excludes the upper bound, so the index falls in
            // 0..Count-1.
            int index = UnityEngine.Random.Range(0, BackgroundImagesPool.Count);
            CurrentlyLoadedObject = BackgroundImagesPool[index];
            LoadBackgroundImageResource(CurrentlyLoadedObject, this);
            BackgroundImage.sprite = CurrentlyLoadedObject.GetLoadedObject<Sprite>();
        }

        private void LoadBackgroundImageResource(VMResourceObject objectToLoad, object loadingSource) {
            objectToLoad?.LoadItem<Sprite>(loadingSource);
        }

        private void ReleaseBackgroundImageResource(VMResourceObject objectToRelease, object loadingSource) {
            objectToRelease?.ReleaseItem(loadingSource);
        }

        private void OnEnable() {
            RollAndSetLoadingBackground(); 
        }

        private void OnDisable() {
            ReleaseBackgroundImageResource(CurrentlyLoadedObject, this);
        }
    }
}
