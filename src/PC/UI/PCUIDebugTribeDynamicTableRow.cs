/*
 * Fills one row of a debug table of tribe statistics. A row is a list of pooled cell elements. The
 * serialized prefab is reused as cell 0, and further cells come from the injected factory under
 * this transform. SetStatisticRow lays out two cells, a tribe label and one figure for that tribe.
 * SetDependeciesStatisticRow lays out a label cell plus one cell for each tribe in the given list,
 * comparing the row's tribe with each of them. A null tribe marks the header row. Cells beyond
 * those used are deactivated.
 */
using System.Collections.Generic;
using System.Linq;
using PC.Citizens;
using VM;
using UnityEngine;
using Zenject;

namespace PC.UI
{
    public class PCUIDebugTribeDynamicTableRow : MonoBehaviour
    {
        [Inject]
        protected GenericMonoFactory Factory;

        [SerializeField] PCUIDebugTribeDynamicTableRowElement RowElementPrefab;
        /// <summary>
        /// Holds the tribe of the current row, or null for the header row, and is read back through
        /// GetRowsTribe.
        /// </summary>
        PCCitizenTribe RowsTribe;

        List<PCUIDebugTribeDynamicTableRowElement> RowElements = new List<PCUIDebugTribeDynamicTableRowElement>();

        public PCCitizenTribe GetRowsTribe()
        {
            return RowsTribe;
        }

        public void SetStatisticRow(ETribeDebugStatisticTable tribeStatistic, PCCitizenTribe tribe = default)
        {
            RowsTribe = tribe;
            bool isAllRow = RowsTribe == null;
            // Puts the prefab itself into the pool as cell 0, so it is filled rather than
            // duplicated.
            if (!RowElements.Contains(RowElementPrefab))
            {
                RowElements.Add(RowElementPrefab);
            }
            int index = 0;

            // There are always two cells: index 0 is the label and index 1 is the value.
            for (index = 0; index < 2; index++)
            {
                PCUIDebugTribeDynamicTableRowElement rowElement;
                if (index >= RowElements.Count)
                {
                    rowElement = Factory.Create<PCUIDebugTribeDynamicTableRowElement>(RowElementPrefab, transform);
                    RowElements.Add(rowElement);
                }
                else
                {
                    rowElement = RowElements[index];
                }

                // In the header row, both cells are set with default arguments, so they carry no
                // value text.
                if (isAllRow)
                {
                    rowElement.SetElement();
                }
                else if (index == 0)
                {
                    rowElement.SetElement(tribe: RowsTribe);
                }
                else
                {
                    string value = "";
                    PCCitizenTribeCitizensManager tribeCitizensManager = RowsTribe.TribeCitizensManager;
                    switch (tribeStatistic)
                    {
                        case ETribeDebugStatisticTable.Population:
                            value = tribeCitizensManager.GetTotalCitizensCount().ToString();
                            break;
                        case ETribeDebugStatisticTable.TotalCommonCitizens:
                            // Counts the tribe's citizens whose ClusterCitizenManager lists more
                            // than one tribe.
                            int sharedCitizens = RowsTribe.Citizens.Count(c => c.ClusterCitizenManager.Tribes.Count > 1);
                            int totalCitizens = tribeCitizensManager.GetTotalCitizensCount();
                            // Gives the ratio as a two-decimal string, for example 3 shared of 12
                            // gives 0.25. A population of zero yields "0" instead of dividing by
                            // zero.
                            value = totalCitizens > 0 ? ((float)sharedCitizens / totalCitizens).ToString("n2") : "0";
                            break;
                        case ETribeDebugStatisticTable.SickCount:
                            value = "";
                            break;
                        case ETribeDebugStatisticTable.IdleCount:
                            value = tribeCitizensManager.GetFreeCitizensCount().ToString();
                            break;
                    }

                    rowElement.SetElement(valueText: value);
                }

                // Moving each used cell to the end in turn keeps the child order equal to the pool
                // order.
                rowElement.transform.SetAsLastSibling();
                rowElement.gameObject.SetActive(true);
            }
            // Hides any cells left over from a wider earlier layout of this row.
            for (; index < RowElements.Count; index++)
            {
                RowElements[index].gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// comparedTribe becomes the row's tribe. Each listed tribe gets a cell comparing it with
        /// comparedTribe, or a header cell labelled with that tribe when comparedTribe is null.
        /// </summary>
        public void SetDependeciesStatisticRow(List<PCCitizenTribe> tribes, ETribeDebugStatisticTable tribeStatistic, PCCitizenTribe comparedTribe = default)
        {
            RowsTribe = comparedTribe;
            bool isAllRow = RowsTribe == null;
            if (!RowElements.Contains(RowElementPrefab))
            {
                RowElements.Add(RowElementPrefab);
            }
            
            //Generate Label Tribe Element
            PCUIDebugTribeDynamicTableRowElement rowElement;
            // The prefab was just ensured in the pool, so this branch takes it as the label cell.
            if (RowElements.Count > 0)
            {
                rowElement = RowElements[0];
            }
            else
            {
                rowElement = Factory.Create<PCUIDebugTribeDynamicTableRowElement>(RowElementPrefab, transform);
                RowElements.Add(rowElement);
            }

            if (rowElement)
            {
                // The header row leaves the corner label cell empty, and other rows label it with
                // their own tribe.
                if (isAllRow)
                {
                    rowElement.SetElement();
                }
                else
                {
                    rowElement.SetElement(tribe: RowsTribe);
                }

                rowElement.transform.SetAsLastSibling();
                rowElement.gameObject.SetActive(true);
            }
            
            // Tribe cells start at index 1, after the label cell.
            int index = 1;
            foreach (PCCitizenTribe tribe in tribes)
            {
                if (index >= RowElements.Count)
                {
                    rowElement = Factory.Create<PCUIDebugTribeDynamicTableRowElement>(RowElementPrefab, transform);
                    RowElements.Add(rowElement);
                }
                else
                {
                    rowElement = RowElements[index];
                }

                if (isAllRow)
                {
                    // In the header row, each column cell is given its tribe as the column label.
                    rowElement.SetElement(tribe);
                }
                else
                {
                    string value = "";
                    System.Action<string> changeValueEvent = null;
                    // The diagonal, where a tribe meets itself, shows x.
                    if (RowsTribe == tribe)
                    {
                        value = "x";
                    }
                    else
                    {
                        switch (tribeStatistic)
                        {
                            // Leaves the value empty, so the cell's text objects are hidden.
                            case ETribeDebugStatisticTable.RelationDestinations:
                                break;
                            case ETribeDebugStatisticTable.CommonCitizens:
                                PCCitizenTribeRelation relation = RowsTribe.GetRelations()[tribe];
                                int count = relation.GetTotalCitizens();
                                if (count > 0)
                                {
                                    // Gives the share of the relation's citizens living in the
                                    // same clusters, for example 4 of 10 gives 0.4 written with
                                    // two decimals.
                                    value = ((float)relation.GetCitizensCountInSameClusters() / count).ToString("n2");
                                }
                                else
                                {
                                    value = "0";
                                }
                                break;
                            case ETribeDebugStatisticTable.Relations:
                                PCCitizenTribeRelation changeValueRelation = RowsTribe.GetRelations()[tribe];
                                //Edited value
                                changeValueEvent = (value) =>
                                {
                                    if (float.TryParse(value, out float newValue))
                                    {
                                        newValue = Mathf.Clamp(newValue, 1f, 100f);
                                        changeValueRelation.DEBUG_ChangeRelationValue(newValue);
                                    }
                                };
                                value = changeValueRelation.GetValue().ToString("n2");
                                break;
                            case ETribeDebugStatisticTable.RelationChanges:
                                value = RowsTribe.GetRelations()[tribe].GetLastChange().ToString("n2");
                                break;
                            case ETribeDebugStatisticTable.RelationsBrackets:
                                PCCitizenTribeRelation getPursuasionRelation = RowsTribe.GetRelations()[tribe];
                                float val = getPursuasionRelation.GetValue();
                                // Maps the current relation value to its level and shows that
                                // level as text.
                                value = getPursuasionRelation.GetRelationLevel(val).ToString();
                                break;
                        }
                    }

                    // changeValueEvent stays null except for Relations, so only those cells become
                    // editable.
                    rowElement.SetElement(valueText: value, onValueEdited: changeValueEvent);
                }

                rowElement.transform.SetAsLastSibling();
                rowElement.gameObject.SetActive(true);
                index++;
            }
            // Hides pooled cells beyond the current tribe count.
            for (; index < RowElements.Count; index++)
            {
                RowElements[index].gameObject.SetActive(false);
            }
        }

    }
}
