/*
 * Fills a building's production-cycle panel from a ProductionCycleViewArgs bundle: header texts,
 * pooled icon-and-amount labels for input materials and output products, a 0-to-1 cycle slider, a
 * state line and a live productivity percentage. SetupCycle configures everything in one pass and
 * stores the workforce, which Update then reads every frame to recompute productivity. Label lists
 * are pools that start with the scene's prefab instance and grow through Factory.Create.
 * RefreshLabels later changes only the numbers on those labels, in the order SetupCycle laid them
 * out.
 */
using UnityEngine;
using UnityEngine.UI;
using I2.Loc;
using PC.Citizens;
using TMPro;
using VM;
using Zenject;
using System.Collections.Generic;
using System;

namespace PC.UI
{
    public class PCUIProductionCycleView : PCUIView
    {
        /// <summary>
        /// Input bundle for SetupCycle. The icon, amount and name lists of one side are read by the
        /// same index, so amounts and names must hold at least as many entries as the matching icon
        /// list.
        /// </summary>
        public class ProductionCycleViewArgs
        {
            public string Header, MaterialsHeader = "", ProductsHeader = "";
            public bool ShowState;
            public bool ShowMaterials = true;
            public bool ShowProducts = true;
            public List<string> MaterialNames;
            public List<string> ProductNames;
            public List<Sprite> MaterialIcons;
            public List<Sprite> ProductIcons;
            public List<int> MaterialAmounts;
            public List<int> ProductAmounts;
            public Sprite CycleIcon;
            public float ProductionCycleValue;
            public PCCitizenWorkforce Workforce;
            public PCBuildingFunctionResourceProduction ProductionModel;
        }

        [SerializeField] private TextMeshProUGUI Header;

        [SerializeField] private PCUIBasicLabel MaterialsHeader;
        [SerializeField] private RectTransform MaterialsRoot;
        [SerializeField] private PCUIBasicLabel MaterialLabelPrefab;
        [SerializeField] private PCUIBasicLabel ProductsHeader;
        [SerializeField] private RectTransform ProductsRoot;
        [SerializeField] private PCUIBasicLabel ProductLabelPrefab;

        [SerializeField] public Slider ProductionCycleSlider;

        [SerializeField] private TextMeshProUGUI CycleStateText;
        [SerializeField] private TextMeshProUGUI Productivity;
        [SerializeField] private RectTransform CycleStateContent;
        [SerializeField] private Image CycleIcon;

        [SerializeField] private VMFixedTooltip BuildingProductivityTooltip;

        public Action CleanCallbacksAction;
        public Action RefreshLabelsAction;

        [SerializeField] [HideInInspector] private PCCitizenWorkforce Workforce;

        private List<PCUIBasicLabel> MaterialLabels = new List<PCUIBasicLabel>();
        private List<PCUIBasicLabel> ProductLabels = new List<PCUIBasicLabel>();
        /// <summary>
        /// Starts at -1 so the first computed percentage always differs and the text is written
        /// once, even when productivity is 0.
        /// </summary>
        private int lastProductivity = -1;

        [Inject] private PCDefaults Defaults;

        public void Initialize()
        {
            BuildingProductivityTooltip.Content<PCUITooltipContentBuildingProductivity>().Initialize();
        }

        public void SetupCycle(ProductionCycleViewArgs args)
        {
            Workforce = args.Workforce;

            if (args.Header != string.Empty)
            {
                Header.gameObject.SetActive(true);
                Header.text = args.Header;
            }
            else
            {
                Header.gameObject.SetActive(false);
            }

            // The materials header also needs at least one material icon, so an empty input list
            // hides it; the products header has no such count check.
            if (args.ShowMaterials && args.MaterialsHeader != string.Empty && args.MaterialIcons.Count > 0)
            {
                MaterialsHeader.gameObject.SetActive(true);
                MaterialsHeader.SetTitle(args.MaterialsHeader);
            }
            else
            {
                MaterialsHeader.gameObject.SetActive(false);
            }

            if (args.ShowProducts && args.ProductsHeader != string.Empty)
            {
                ProductsHeader.gameObject.SetActive(true);
                ProductsHeader.SetTitle(args.ProductsHeader);
            }
            else
            {
                ProductsHeader.gameObject.SetActive(false);
            }

            if (args.ShowState)
                CycleStateContent.gameObject.SetActive(true);
            else
                CycleStateContent.gameObject.SetActive(false);

            if (args.CycleIcon)
            {
                CycleIcon.gameObject.SetActive(true);
                CycleIcon.sprite = args.CycleIcon;
            }
            else
                CycleIcon.gameObject.SetActive(false);

            // Tooltips
            BuildingProductivityTooltip.enabled = true;
            BuildingProductivityTooltip.Content<PCUITooltipContentBuildingProductivity>().SetupTooltip(args.Workforce, args.ProductionModel);

            // Resets the slider to 0 on a 0..1 range; UpdateSlider at the end then writes the real
            // cycle value, so calling it any earlier would have its value cleared here.
            SetupProductionCycleSlider();

            // The prefab instance in the scene joins its pool as element 0, so it is reused as the
            // first label rather than only cloned; the Contains check keeps repeated SetupCycle
            // calls from adding it twice.
            if (!ProductLabels.Contains(ProductLabelPrefab))
                ProductLabels.Add(ProductLabelPrefab);

            if (!MaterialLabels.Contains(MaterialLabelPrefab))
                MaterialLabels.Add(MaterialLabelPrefab);

            if (args.ShowMaterials)
                Setup(args.MaterialIcons, args.MaterialAmounts, MaterialLabels, MaterialsRoot, MaterialLabelPrefab, args.MaterialNames);
            else
                this.Deactivate(MaterialLabels, 0);

            if (args.ShowProducts)
                Setup(args.ProductIcons, args.ProductAmounts, ProductLabels, ProductsRoot, ProductLabelPrefab, args.ProductNames);
            else
                this.Deactivate(ProductLabels, 0);

            UpdateSlider(args.ProductionCycleValue);
        }

        public void SetStateLabel(string text, Color color)
        {
            CycleStateText.text = text;
            CycleStateText.color = color;
        }

        private void SetupProductionCycleSlider()
        {
            ProductionCycleSlider.value = 0;
            ProductionCycleSlider.minValue = 0;
            ProductionCycleSlider.maxValue = 1;
        }

        /// <summary>
        /// Reuses labels from labelsList by position and creates new ones under root only when
        /// there are more icons than pooled labels. Example: with a pool of 2 and 3 icons, indices
        /// 0 and 1 are reused, index 2 is created and added, and Deactivate receives 3.
        /// SetAsLastSibling on each label in turn keeps the layout order equal to the list order.
        /// </summary>
        private void Setup(List<Sprite> icons, List<int> amounts, List<PCUIBasicLabel> labelsList, RectTransform root, PCUIBasicLabel prefab, List<string> names = null)
        {
            int i = 0;

            foreach (Sprite iconSprite in icons)
            {
                PCUIBasicLabel label = null;

                if (i >= labelsList.Count)
                {
                    label = Factory.Create<PCUIBasicLabel>(prefab, root);
                    labelsList.Add(label);
                }
                else
                    label = labelsList[i];

                label.SetValueConvertString("-1", "∞");

                label.SetIcon(iconSprite);
                label.SetValue(amounts[i].ToString());
                label.gameObject.SetActive(true);
                label.transform.SetAsLastSibling();

                if (names != null)
                    label.SetTooltip(names[i]);

                ++i;
            }

            this.Deactivate(labelsList, i);
        }
        
        /// <summary>
        /// Writes only the displayed numbers, matched to labels by index; icons, visibility and
        /// tooltips stay as Setup left them, and values beyond the pooled labels are dropped by the
        /// break.
        /// </summary>
        public void RefreshLabels(List<int> materials, List<int> products)
        {
            int i = 0;
            foreach(int val in materials)
            {
                if (i >= MaterialLabels.Count)
                    break;

                MaterialLabels[i].SetValue(val.ToString());
                ++i;
            }

            i = 0;
            foreach (int val in products)
            {
                if (i >= ProductLabels.Count)
                    break;

                ProductLabels[i].SetValue(val.ToString());
                ++i;
            }
        }

        private void Update()
        {
            UpdateProductivity();
        }

        /// <summary>
        /// Productivity is production points as a percentage of the ProductivityPerCitizen baseline
        /// for every workforce slot. Example: 150 points, ProductivityPerCitizen 50 and 4 slots
        /// give 100*150/(50*4) = 75, shown as 75%. With no workforce or zero slots it stays 0,
        /// which also avoids a division by zero; the int cast drops any fraction.
        /// </summary>
        private void UpdateProductivity()
        {
            float newProductivity = 0;

            if (Workforce != null && Workforce.GetWorkforceSlots() > 0)
                newProductivity = (float)(100 * Workforce.GetCalculatedProductionPoints()) / (float)(Defaults.ProductivityPerCitizen * Workforce.GetWorkforceSlots());

            UpdateProductivity((int)newProductivity);
        }

        /// <summary>
        /// The text is rebuilt only when the integer percentage changes, but an open tooltip
        /// receives the value every frame.
        /// </summary>
        private void UpdateProductivity(int value)
        {
            if (lastProductivity != value)
            {
                lastProductivity = value;
                Productivity.SetText(value.ToString() + "%");
            }

            if(BuildingProductivityTooltip.IsShown)
                BuildingProductivityTooltip.Content<PCUITooltipContentBuildingProductivity>().RefreshProductivity(value);
        }

        public void UpdateSlider(float value)
        {
            ProductionCycleSlider.value = value;
        }

        public void ClearCallbacks()
        {

        }
    }
}
