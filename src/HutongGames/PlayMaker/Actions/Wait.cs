/*
 * Keeps the state from finishing until time has passed, counting either scaled frame time or real
 * time since startup.
 */
using UnityEngine;

namespace HutongGames.PlayMaker.Actions
{
	[ActionCategory(ActionCategory.Time)]
	[Tooltip("Delays a State from finishing by the specified time. NOTE: Other actions continue, but FINISHED can't happen before Time.")]
	public class Wait : FsmStateAction
	{
		[RequiredField]
		public FsmFloat time;
		public FsmEvent finishEvent;
		public bool realTime;

		private float startTime;
		private float timer;

		public override void Reset()
		{
			time = 1f;
			finishEvent = null;
			realTime = false;
		}

		public override void OnEnter()
		{
			// A zero or negative time sends finishEvent and finishes on entry without waiting a
			// frame.
			if (time.Value <= 0)
			{
				Fsm.Event(finishEvent);
				Finish();
				return;
			}

			startTime = FsmTime.RealtimeSinceStartup;
			timer = 0f;
		}

		public override void OnUpdate()
		{
			if (realTime)
			{
				// Real-time mode measures from startTime instead of adding frame deltas, so time
				// scale does not slow it.
				timer = FsmTime.RealtimeSinceStartup - startTime;
			}
			else
			{
				timer += Time.deltaTime;
			}

			if (timer >= time.Value)
			{
				// Finish is called before finishEvent is sent.
				Finish();
				if (finishEvent != null)
				{
					Fsm.Event(finishEvent);
				}
			}
		}
	}
}
