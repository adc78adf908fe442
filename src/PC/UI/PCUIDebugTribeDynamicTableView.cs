/*
 * Debug panel that tabulates a chosen statistic for the active tribes, with one pooled row per
 * tribe. ShowTribeTableView toggles the panel for a statistic, rebuilds the rows and subscribes to
 * citizen or relation events so the table refreshes while it is visible; Hide drops those
 * subscriptions. Dependency statistics add a header row at index 0, built from the whole tribe
 * list, and the tribe rows follow it. Initialize, which is not marked for injection, wires the
 * close button, the debug console input and the relations update button.
 */
using System.Collections.Generic;
using PC.Citizens;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

namespace PC.UI
{
    public class PCUIDebugTribeDynamicTableView : PCUIView
    {
        [Inject] private PCCitizenManager CitizenManager;
        [Inject] private PCCitizenTribeRelationManager TribeRelationManager;
        [Inject] private PCInput.IInputManager InputManager;
        [Inject] private PCCitizenTribeRelationManager RelationsManager;
        
        [SerializeField] private TextMeshProUGUI HeaderLabel;
        [SerializeField] private PCUIDebugTribeDynamicTableRow RowPrefab;

        [SerializeField] private Transform RowsRoot;
        [SerializeField] private Button CloseButton;
        [SerializeField] private GameObject NoActiveTribesLabel;

        /// <summary>
        /// Row pool reused across refreshes; in dependency tables index 0 is the header row.
        /// </summary>
        private List<PCUIDebugTribeDynamicTableRow> RowsList = new List<PCUIDebugTribeDynamicTableRow>();
        private ETribeDebugStatisticTable CurrentShowedStatistic;
        /// <summary>
        /// Last fetched active tribes, also handed to dependency rows so each can cover every
        /// tribe.
        /// </summary>
        private List<PCCitizenTribe> Tribes;

        [SerializeField] private Button UpdateRelationsDestinations;
        [SerializeField] private Button UpdateRelationsChanges;

        public void Initialize()
        {
            if (RowPrefab)
            {
                RowPrefab.gameObject.SetActive(false);
            }

            if (CloseButton)
            {
                CloseButton.onClick.AddListener(OnCloseAction);
            }

            if (InputManager != null)
            {
                // Removing before adding keeps a single console handler if Initialize runs again.
                InputManager.DebugCosnoleButtonDown -= OnCloseAction;
                InputManager.DebugCosnoleButtonDown += OnCloseAction;
            }

            // The relations update button calls the relation manager's debug update for all
            // changes directly.
            UpdateRelationsChanges.onClick.AddListener(RelationsManager.DEBUG_UpdateAllChanges);
        }

        public void ShowTribeTableView(ETribeDebugStatisticTable tribeStatistic)
        {
            // Asking for the statistic already on screen closes the panel, so a second identical
            // request toggles it off.
            if (IsShown && CurrentShowedStatistic == tribeStatistic)
            {
                Hide();
            }
            else
            {
                // ClearCallbacks must run before CurrentShowedStatistic changes, because it picks
                // which events to drop from that field; called later, it would leave the previous
                // statistic's extra handler subscribed.
                ClearCallbacks();
                CurrentShowedStatistic = tribeStatistic;
                HeaderLabel.SetText(GetHeaderText(CurrentShowedStatistic));
                RefreshContent();
                RegisterCallbacks();
                Show();
            }
        }

        private void RefreshTribeDependenciesView()
        {
            Tribes = CitizenManager.GetActiveTribesList();

            // The header row is created once, kept at index 0 and filled with a null tribe.
            if (RowsList.Count == 0)
            {
                PCUIDebugTribeDynamicTableRow newRow = Factory.Create(RowPrefab, RowsRoot);
                RowsList.Add(newRow);
            }
            
            RowsList[0].SetDependeciesStatisticRow(Tribes, CurrentShowedStatistic, null);
            // Moving each row to last sibling as it is filled makes the on-screen order follow the
            // list order.
            RowsList[0].transform.SetAsLastSibling();
            RowsList[0].gameObject.SetActive(true);
            
            // Tribe rows start at index 1 so the header is kept; with three tribes, rows 0 to 3
            // are used and a count of 4 goes to Deactivate.
            RefreshTableContentRows(true);
        }

        private void RefreshTribeStatisticsView()
        {
            Tribes = CitizenManager.GetActiveTribesList();

            RefreshTableContentRows();
        }

        private void RefreshTableContentRows(bool dependencyTable = false)
        {
            // Start index: 1 skips the header in dependency tables, 0 otherwise; after the loop it
            // equals the number of rows in use.
            var tribesCount = dependencyTable ? 1 : 0;
            // With no tribes the label is shown and no tribe rows are filled, yet a dependency
            // header row stays counted.
            NoActiveTribesLabel.gameObject.SetActive(Tribes.Count == 0);
            if (Tribes.Count > 0)
            {
                foreach (PCCitizenTribe tribe in Tribes)
                {
                    PCUIDebugTribeDynamicTableRow row;
                    if (tribesCount >= RowsList.Count)
                    {
                        row = Factory.Create(RowPrefab, RowsRoot);
                        RowsList.Add(row);
                    }
                    else
                    {
                        row = RowsList[tribesCount];
                    }

                    if (dependencyTable)
                    {
                        row.SetDependeciesStatisticRow(Tribes, CurrentShowedStatistic, tribe);
                    }
                    else
                    {
                        // Plain statistics fill each row from a single tribe.
                        row.SetStatisticRow(CurrentShowedStatistic, tribe);
                    }
                    
                    row.transform.SetAsLastSibling();
                    row.gameObject.SetActive(true);

                    tribesCount++;
                }
            }

            Deactivate(RowsList, tribesCount);
        }

        private void RefreshContent()
        {
            if (IsDependencyStatistic(CurrentShowedStatistic))
            {
                RefreshTribeDependenciesView();
                return;
            }
            
            RefreshTribeStatisticsView();
        }

        /// <summary>
        /// Updates the row bound to one tribe in place; if no row holds that tribe, nothing
        /// happens.
        /// </summary>
        private void RefreshSingleRow(PCCitizenTribe tribe, ETribeDebugStatisticTable tribeStatistc)
        {
            var row = RowsList.Find(r => r.GetRowsTribe() == tribe);
            if (row)
            {
                if (IsDependencyStatistic(tribeStatistc))
                {
                    row.SetDependeciesStatisticRow(Tribes, tribeStatistc, tribe);
                }
                else
                {
                    row.SetStatisticRow(tribeStatistc, tribe);
                }
            }
        }

        private bool IsDependencyStatistic(ETribeDebugStatisticTable tribeStatistic)
        {
            // True for the tables built with a header row: CommonCitizens, the five relation
            // tables and CollaborationFactor. Population, total, sick, idle and unlisted values
            // fall through to false.
            switch (tribeStatistic)
            {
                case ETribeDebugStatisticTable.Population:
                    break;
                case ETribeDebugStatisticTable.CommonCitizens:
                    return true;
                case ETribeDebugStatisticTable.TotalCommonCitizens:
                    break;
                case ETribeDebugStatisticTable.SickCount:
                    break;
                case ETribeDebugStatisticTable.IdleCount:
                    break;
                case ETribeDebugStatisticTable.Relations:
                    return true;
                case ETribeDebugStatisticTable.RelationChanges:
                    return true;
                case ETribeDebugStatisticTable.RelationDestinations:
                    return true;
                case ETribeDebugStatisticTable.RelationsBrackets:
                    return true;
                case ETribeDebugStatisticTable.RelationsDestinationBrackets:
                    return true;
                case ETribeDebugStatisticTable.CollaborationFactor:
                    return true;
                default:
                    break;
            }
            
            return false;
        }

        private string GetHeaderText(ETribeDebugStatisticTable tribeStatistic)
        {
            // Fixed English headings; an unlisted value shows Default.
            switch (tribeStatistic)
            {
                case ETribeDebugStatisticTable.Population:
                    return "Population";
                case ETribeDebugStatisticTable.CommonCitizens:
                    return "Common citizens";
                case ETribeDebugStatisticTable.TotalCommonCitizens:
                    return "Total Common citizens";
                case ETribeDebugStatisticTable.SickCount:
                    return "Sick citizens";
                case ETribeDebugStatisticTable.IdleCount:
                    return "Idle citizens";
                case ETribeDebugStatisticTable.Relations:
                    return "Relations";
                case ETribeDebugStatisticTable.RelationChanges:
                    return "Relations changes";
                case ETribeDebugStatisticTable.RelationDestinations:
                    return "Relations destinations";
                case ETribeDebugStatisticTable.RelationsBrackets:
                    return "Relations brackets";
                case ETribeDebugStatisticTable.RelationsDestinationBrackets:
                    return "Relations destinations brackets";
                case ETribeDebugStatisticTable.CollaborationFactor:
                    return "Collaboration factor";
                default:
                    return "Default";
            }
        }

        /// <summary>
        /// Shared by the close button and the debug console key; it only hides, so the key never
        /// opens the panel.
        /// </summary>
        private void OnCloseAction()
        {
            if (IsShown)
            {
                Hide();
            }
        }

        public override void Hide()
        {
            // Callbacks are dropped before the base hide so a hidden table stops refreshing.
            ClearCallbacks();
            base.Hide();
        }

        private void RegisterCallbacks()
        {
            // A change in the total citizen count always triggers a refresh. IdleCount also
            // listens to free-citizen changes, and CommonCitizens and the listed relation tables
            // listen to relation recalculation, so each adds at most one extra event.
            CitizenManager.GetState().EventTotalCitizenCountChanged += RefreshContent;
            if (CurrentShowedStatistic == ETribeDebugStatisticTable.IdleCount)
            {
                CitizenManager.GetState().EventFreeCitizenCountChanged += RefreshContent;
                return;
            }

            if (CurrentShowedStatistic == ETribeDebugStatisticTable.CommonCitizens ||
                CurrentShowedStatistic == ETribeDebugStatisticTable.Relations ||
                CurrentShowedStatistic == ETribeDebugStatisticTable.RelationChanges ||
                CurrentShowedStatistic == ETribeDebugStatisticTable.RelationDestinations ||
                CurrentShowedStatistic == ETribeDebugStatisticTable.RelationsBrackets ||
                CurrentShowedStatistic == ETribeDebugStatisticTable.RelationsDestinationBrackets)
            {
                TribeRelationManager.EventRelationsCalculate += RefreshContent;
                return;
            }
        }

        private void ClearCallbacks()
        {
            // Mirrors RegisterCallbacks branch for branch, so it relies on CurrentShowedStatistic
            // still holding the value that was used when subscribing.
            CitizenManager.GetState().EventTotalCitizenCountChanged -= RefreshContent;
            if (CurrentShowedStatistic == ETribeDebugStatisticTable.IdleCount)
            {
                CitizenManager.GetState().EventFreeCitizenCountChanged -= RefreshContent;
                return;
            }

            if (CurrentShowedStatistic == ETribeDebugStatisticTable.CommonCitizens ||
                CurrentShowedStatistic == ETribeDebugStatisticTable.Relations ||
                CurrentShowedStatistic == ETribeDebugStatisticTable.RelationChanges ||
                CurrentShowedStatistic == ETribeDebugStatisticTable.RelationDestinations ||
                CurrentShowedStatistic == ETribeDebugStatisticTable.RelationsBrackets ||
                CurrentShowedStatistic == ETribeDebugStatisticTable.RelationsDestinationBrackets)
            {
                TribeRelationManager.EventRelationsCalculate -= RefreshContent;
                return;
            }
        }
    }
}
