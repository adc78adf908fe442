/*
 * Shows a production chain as up to Materials.Count input slots leading to one product slot. It
 * takes three kinds of input: resource lists, a single resource set where negative amounts are
 * inputs and positive ones are outputs, or separate input and output sets. Each Setup fills slots
 * from index 0, hides the slots left over and calls Show. When nothing is consumed, the produced
 * resource goes into the first input slot as a deposit amount. Both labels start hidden and appear
 * only through SetLeftLabel and SetRightLabel.
 */
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;

namespace PC.UI
{
    public class PCUIProductionChainView : PCUIView
    {
        [SerializeField] private TextMeshProUGUI LeftLabel;
        [SerializeField] private TextMeshProUGUI RightLabel;
        [SerializeField] private List<PCUIProductionResource> Materials;
        [SerializeField] private PCUIProductionResource Product;

        private void Awake()
        {
            LeftLabel.gameObject.SetActive(false);
            RightLabel.gameObject.SetActive(false);
        }

        public void Setup(List<PCResource> materials, PCResource product)
        {
            // Materials beyond the slot count are dropped, so five materials with four slots show
            // only the first four.
            for (int index = 0; index < materials.Count; index++)
            {
                if (index < Materials.Count)
                {
                    Materials[index].SetResource(materials[index]);
                    Materials[index].gameObject.SetActive(true);
                }
            }
            for (int index = materials.Count; index < Materials.Count; index++)
            {
                Materials[index].gameObject.SetActive(false);
            }
            Product.SetResource(product);
            Show();
        }

        public void Setup(PCResourceSet productionFunctionResources, float efficency = 1, 
            PCResourceDepositInstance depositInstance = null)
        {
            PCResource outputResource = null;
            int materialIndex = 0;
            foreach (KeyValuePair<PCResource, int> resourceKeyValuePair in productionFunctionResources.ValueByResource)
            {
                // Amounts are negated and scaled: {wood: -2, planks: 1} at efficiency 1.5 shows
                // wood as 3.0 and planks as 1.5.
                if (resourceKeyValuePair.Value < 0 && materialIndex < Materials.Count)
                {
                    Materials[materialIndex].SetResource(resourceKeyValuePair.Key, (-resourceKeyValuePair.Value * efficency).ToString("F1"));
                    Materials[materialIndex].gameObject.SetActive(true);
                    materialIndex++;
                } 
                if(resourceKeyValuePair.Value > 0)
                {
                    // If several resources are positive, Product shows the last one enumerated.
                    outputResource = resourceKeyValuePair.Key;
                    Product.SetResource(resourceKeyValuePair.Key, (resourceKeyValuePair.Value * efficency).ToString("F1"));
                }
            }

            
            if (materialIndex == 0 && outputResource != null)
            {
                int resourceDeposit = -1;
                if (depositInstance != null)
                {
                    // A deposit that lacks this resource leaves 0 in resourceDeposit, which is
                    // shown as 0; only a null deposit or a stored -1 gives ∞.
                    depositInstance.ResourceDepositsCollection.ValueByResource.TryGetValue(outputResource, out resourceDeposit);
                }
                // This path needs at least one material slot.
                Materials[0].SetResource(outputResource, resourceDeposit == -1 ? "∞" : resourceDeposit.ToString());
                Materials[0].gameObject.SetActive(true);
                materialIndex++;
            }
            
            for (; materialIndex < Materials.Count; materialIndex++)
            {
                Materials[materialIndex].gameObject.SetActive(false);
            }
            Show();
        }
        
        public void Setup(PCResourceSet materials, PCResourceSet products, float efficency = 1)
        {
            int materialIndex = 0;
            
            void SetMaterial(PCResource resource, string value)
            {
                // The local function shares materialIndex, so each call fills the next slot.
                Materials[materialIndex].SetResource(resource, value);
                Materials[materialIndex].gameObject.SetActive(true);
                materialIndex++;
            }
            
            foreach (KeyValuePair<PCResource, int> resourceKeyValuePair in materials.ValueByResource)
            {
                if (materialIndex < Materials.Count)
                {
                    // Input amounts are scaled as given, with no change of sign.
                    SetMaterial(resourceKeyValuePair.Key, (resourceKeyValuePair.Value * efficency).ToString("F1"));
                }
            }

            // With no inputs, the first product fills slot 0 as an unlimited deposit.
            if (materialIndex == 0 && products.ValueByResource.Count > 0)
            {
                SetMaterial(products.ValueByResource.First().Key, "∞");
                SetLeftLabel("Deposit");
            }
            
            for (; materialIndex < Materials.Count; materialIndex++)
            {
                Materials[materialIndex].gameObject.SetActive(false);
            }
            // Each product overwrites the single Product slot, so the last one enumerated stays.
            foreach (KeyValuePair<PCResource, int> resourceKeyValuePair in products.ValueByResource)
            {
                Product.SetResource(resourceKeyValuePair.Key, (resourceKeyValuePair.Value * efficency).ToString("F1"));
                Product.gameObject.SetActive(true);
            }
            Show();
        }

        public void SetLeftLabel(string value)
        {
            LeftLabel.text = value;
            LeftLabel.gameObject.SetActive(true);
        }
        
        public void SetRightLabel(string value)
        {
            RightLabel.text = value;
            RightLabel.gameObject.SetActive(true);
        }        
    }
}
