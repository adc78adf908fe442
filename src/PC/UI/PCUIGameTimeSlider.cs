/*
 * Scrolling timeline of work, rest and leisure phase bars. Setup reads the phase lengths and then
 * waits for the game to be ready. OnGameReadyToPlay then sizes the three prefabs in proportion to
 * one cycle, builds two milestones of bars, and offsets the strip to the current tick. Tick moves
 * the container left by DistancePerTick and broadcasts the fade x to the bars. AddTimeMilestone
 * appends the next milestone and retires the oldest one. Bars pass through two generations:
 * OldBars moves into BarsToDestroy, and BarsToDestroy is destroyed on the next call.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using PC.Citizens;
using UnityEngine;
using Zenject;

namespace PC.UI
{
	public class PCUIGameTimeSlider : PCUIView
	{
		[Inject] 
		private PCDefaults Defaults = default;
		[Inject]
		private IGameManager GameManager = default;
		[Inject]
		private PCTimeManager TimeManager = default;
		[Inject]
		private PCCitizenScheduleManager ScheduleManager = default;

		[SerializeField]
		private RectTransform Container = default;
		[SerializeField]
		private RectTransform ReferencePhaseSizeObject = default;
		[SerializeField]
		private PCUIGameTimePhaseBar WorkTimePhasePrefab = default;
		[SerializeField]
		private PCUIGameTimePhaseBar RestTimePhasePrefab = default;
		[SerializeField]
		private PCUIGameTimePhaseBar LeisureTimePhasePrefab = default;

		private List<PCUIGameTimePhaseBar> OldBars = new List<PCUIGameTimePhaseBar>();
		private List<PCUIGameTimePhaseBar> BarsToDestroy = new List<PCUIGameTimePhaseBar>();
		/// <summary>
		/// Container units moved per tick, i.e. the width of one cycle divided by the ticks in one
		/// cycle.
		/// </summary>
		private float DistancePerTick;
		private int WorkTimeSize = 0;
		private int RestTimeSize = 0;
		private int LeisureTimeSize = 0;

		/// <summary>
		/// Day number shown on rest bars; it is pre-incremented before each label is written.
		/// </summary>
		private int FirstDayInMilestoneLabel = 1;
		#region Fade Animation
		
		[SerializeField]
		private RectTransform StartFadingPosition;
		/// <summary>
		/// Right edge of StartFadingPosition in its own rect coordinates.
		/// </summary>
		private float _FadePosition => StartFadingPosition.rect.x + StartFadingPosition.rect.width;

		public Action<float> EventOnTimeSliderTick;

        #endregion
		
		#region Setup

		public void Setup()
		{
			// Phases fill work, rest and leisure in order from Item2. A zero-length phase leaves
			// its slot at 0, so the next phase fills that same slot. The loop stops once all three
			// slots are set, and because the sizes persist, a later Setup call keeps the first
			// values.
			foreach (var phase in Defaults.Data.Phases)
			{
				if (WorkTimeSize == 0)
				{
					WorkTimeSize = phase.Item2;
				}
				else if (RestTimeSize == 0)
				{
					RestTimeSize = phase.Item2;
				}
				else
				{
					if (LeisureTimeSize != 0)
						break;

					LeisureTimeSize = phase.Item2;
				}
			}
			
			// The handler is subscribed only when the game is not ready yet, and OnGameReadyToPlay
			// unregisters itself when it runs.
			if (!GameManager.IsGameReadyToPlay())
			{
				GameManager.EventGameReadyToPlay += OnGameReadyToPlay;
				return;
			}

			OnGameReadyToPlay();
		}

		protected override void OnDestroy()
		{
			if (GameManager != null)
			{
				GameManager.EventGameReadyToPlay -= OnGameReadyToPlay;
			}

			base.OnDestroy();
		}

		private void OnGameReadyToPlay()
		{
			GameManager.RemoveOnGameReadyToPlayListenerIfWasInvoked(
				OnGameReadyToPlay);

			// The label counter is rounded down to the milestone start. For example, day 7 with 5
			// cycles per milestone gives 7 - 2 + 1 = 6, and the first rest label then reads 7.
			FirstDayInMilestoneLabel = (TimeManager.GetCurrentDay() - (TimeManager.GetCurrentDay() % Defaults.Data.CyclesPerMilestone)) + 1;

			if (ReferencePhaseSizeObject == null)
			{
				ReferencePhaseSizeObject = Container;
			}

			float widthOfReferencePhaseSizeObject = ReferencePhaseSizeObject.rect.width;
			
			int ticksPerMilestone = TimeManager.GetState().TimeMilestone.GetTicksPerMilestone();

			// Ticks per cycle uses integer division, so any remainder is dropped. For example, a
			// width of 300 with 1200 ticks over 4 cycles gives 300 / 300 = 1 unit per tick.
			DistancePerTick = (widthOfReferencePhaseSizeObject / (ticksPerMilestone / Defaults.Data.CyclesPerMilestone));

			var cyclePhaseSize = (float) (WorkTimeSize + RestTimeSize + LeisureTimeSize);
			float workPercentSize = 0;
			float restPercentSize = 0;
			float funPercentSize = 0;

			workPercentSize = ((float) WorkTimeSize) / cyclePhaseSize;
			restPercentSize = ((float) RestTimeSize) / cyclePhaseSize;
			funPercentSize = ((float) LeisureTimeSize) / cyclePhaseSize;

			// The prefabs themselves are resized so every instance inherits the width. For
			// example, lengths of 6, 2 and 4 make the work bar half the reference width.
			WorkTimePhasePrefab.GetComponent<RectTransform>().sizeDelta = new Vector2(ReferencePhaseSizeObject.rect.width * workPercentSize, WorkTimePhasePrefab.GetComponent<RectTransform>().sizeDelta.y);
			RestTimePhasePrefab.GetComponent<RectTransform>().sizeDelta = new Vector2(ReferencePhaseSizeObject.rect.width * restPercentSize, RestTimePhasePrefab.GetComponent<RectTransform>().sizeDelta.y);
			LeisureTimePhasePrefab.GetComponent<RectTransform>().sizeDelta = new Vector2(ReferencePhaseSizeObject.rect.width * funPercentSize, LeisureTimePhasePrefab.GetComponent<RectTransform>().sizeDelta.y);

			// The templates are hidden; NewTimePhase activates each clone.
			WorkTimePhasePrefab.gameObject.SetActive(false);
			RestTimePhasePrefab.gameObject.SetActive(false);
			LeisureTimePhasePrefab.gameObject.SetActive(false);
			
			// The first milestone goes into BarsToDestroy and the second into OldBars, so the
			// first EndTimeMilestone removes the earliest generation.
			AddFirstTimeMilestone();
			AddTimeMilestone(false);
			MoveToCurrentMilestoneTick();

		}

		private void AddFirstTimeMilestone()
		{
			for (int i = 0; i < Defaults.Data.CyclesPerMilestone; i++)
			{
				var work = NewTimePhase(WorkTimePhasePrefab);
				var fun = NewTimePhase(LeisureTimePhasePrefab);
				// Clones are created in the order work, leisure, rest per cycle. Only the rest bar
				// gets a day label.
				var rest = NewTimePhase(RestTimePhasePrefab, true);

				BarsToDestroy.Add(work);
				BarsToDestroy.Add(rest);
				BarsToDestroy.Add(fun);
			}
		}

		public void AddTimeMilestone(bool endMilestone = true)
		{
			if (endMilestone)
			{
				EndTimeMilestone();
			}

			for (int i = 0; i < Defaults.Data.CyclesPerMilestone; i++)
			{
				var work = NewTimePhase(WorkTimePhasePrefab);
				var fun = NewTimePhase(LeisureTimePhasePrefab);
				var rest = NewTimePhase(RestTimePhasePrefab, true);

				OldBars.Add(work);
				OldBars.Add(rest);
				OldBars.Add(fun);
			}
		}

		private PCUIGameTimePhaseBar NewTimePhase(PCUIGameTimePhaseBar regionPrefab, bool writeDayLabel = false)
		{
			// The label is written on the prefab before cloning, so the clone copies it. The
			// prefab is left holding the last label.
			if (regionPrefab.MilestoneText && writeDayLabel)
				regionPrefab.MilestoneText.text = (++FirstDayInMilestoneLabel).ToString();

			var newPhase = Instantiate(regionPrefab, Container);

			newPhase.gameObject.SetActive(true);

			return newPhase;
		}

		private void EndTimeMilestone()
		{
			var widthOfOldPhasesToDestroy = 0f;

			if (BarsToDestroy.Count > 0)
			{
				foreach (var bar in BarsToDestroy)
				{
					widthOfOldPhasesToDestroy += bar.GetComponent<RectTransform>().rect.width;

					Destroy(bar.gameObject);
				}

				// The container shifts right by the destroyed width so the remaining bars keep
				// their on-screen position.
				Container.anchoredPosition = new Vector2(Container.anchoredPosition.x + widthOfOldPhasesToDestroy, Container.anchoredPosition.y);
				BarsToDestroy.Clear();
			}

			foreach (var bar in OldBars)
			{
				BarsToDestroy.Add(bar);
			}

			OldBars.Clear();
		}
		#endregion

		#region Interface

		public void Tick()
		{
			var newAnchoredPos = Container.anchoredPosition;
			Container.anchoredPosition = new Vector2(newAnchoredPos.x - DistancePerTick, newAnchoredPos.y);
			// Bars receive the fade point after the move, so they fade against the new position.
			EventOnTimeSliderTick?.Invoke(_FadePosition);
		}

		public void MoveToCurrentMilestoneTick()
		{
			// The container is offset relative to its current position by the ticks already
			// elapsed in this milestone. For example, tick 1250 with a base of 1200 and a distance
			// of 1 shifts it 50 units left. Calling this twice shifts the container twice.
			Container.anchoredPosition = new Vector2(Container.anchoredPosition.x - (DistancePerTick * (TimeManager.GetState().CurrentTick % Defaults.Data.BaseTicksPerMilestone)), Container.anchoredPosition.y);
		}

        #endregion
	}
}
