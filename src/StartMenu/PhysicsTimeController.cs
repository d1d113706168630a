/*
 * Switches Unity's time settings between an idle mode and a fast-forward mode and measures how
 * long a fast-forward run takes; the calls go StartPhysics, then ResumeUnityPhysics, then
 * FinishPhysicsStep.
 */
using b;
using UnityEngine;

namespace StartMenu
{
	internal class PhysicsTimeController
	{
		public bool StepRequested;
		public bool PhysicsActive;

		private float startTime;

		public PhysicsTimeController()
		{
			this.StopPhysics();
		}

		public float FinishPhysicsStep()
		{
			// Returns 0 until ResumeUnityPhysics has set the request, then clears it and returns
			// the time elapsed since StartPhysics.
			if (!this.StepRequested)
			{
				return 0f;
			}
			this.StepRequested = false;
			this.PhysicsActive = true;
			AppLog.Log(LogCat.PHYSICS, "PhysxDoInit", null);
			return AppLog.GetTime() - this.startTime;
		}

		public void StartPhysics()
		{
			AppLog.Log(LogCat.PHYSICS, "PhysxPrepare", null);
			Time.fixedDeltaTime = 0.02f;
			Time.maximumDeltaTime = 0.1f;
			Time.timeScale = 99f;
			this.startTime = AppLog.GetTime();
		}

		public void StopPhysics()
		{
			AppLog.Log(LogCat.PHYSICS, "PhysxStop", null);
			this.PhysicsActive = false;
			Time.fixedDeltaTime = 10f;
			Time.maximumDeltaTime = 10f;
			Time.timeScale = 1f;
		}

		public void ResumeUnityPhysics()
		{
			// A timeScale of exactly 99 marks a run begun by StartPhysics, and it is reset to 1
			// here, so later calls do nothing.
			if (Time.timeScale == 99f)
			{
				Time.timeScale = 1f;
				this.StepRequested = true;
				AppLog.Log(LogCat.PHYSICS, "PhysxUpdateUnityPhysic", null);
			}
		}
	}
}
