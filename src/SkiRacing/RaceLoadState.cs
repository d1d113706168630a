/*
 * Resets the current race when entered, then restarts it and hands over to RacePlayState, or, for
 * a competition with no retries left, goes to RaceCommandState.
 */
using Client.Screens;
using GameServer;
using Network;

namespace SkiRacing
{
	public class RaceLoadState : State
	{
		public RaceLoadState()
		{
		}

		public override void OnEnable2()
		{
			base.OnEnable2();
			RaceGameState race = State.GetState<RaceGameState>();
			race.StopRace();
			race.SetReplayMode(false);
			ContinueRace();
		}

		private void ContinueRace()
		{
			RaceGameState race = State.GetState<RaceGameState>();
			if (race.GetRaceType() != Magic.Game.Common.User.RaceType.TRAINING && !race.HasRetries())
			{
				ChangeState<RaceCommandState>();
				return;
			}
			race.StartRace();
			ChangeState<RacePlayState>();
		}
	}
}
