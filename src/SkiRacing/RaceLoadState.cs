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
			RaceGameState lT = State.GetState<RaceGameState>();
			lT.StopRace();
			lT.SetReplayMode(false);
			ContinueRace();
		}

		private void ContinueRace()
		{
			RaceGameState lT = State.GetState<RaceGameState>();
			if ((int)((IRaceContext)lT).GetRaceType() != 0 && !((IRaceContext)lT).HasRetries())
			{
				ChangeState<RaceCommandState>();
				return;
			}
			lT.StartRace();
			ChangeState<RacePlayState>();
		}
	}
}
