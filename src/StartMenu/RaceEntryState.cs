/*
 * Passes the stored race options to RaceGameState, sets the replay flags and switches straight to
 * RacePlayState, so callers must set RaceOptions and IsReplay before enabling it.
 */
using SkiRacing;
using b;
using Magic.Game.Common.User;
using System.Xml.Serialization;
using Client.Screens;
using GameServer;
using Network;
using Magic.Game.Common.Profile;

namespace StartMenu
{
	public class RaceEntryState : State
	{
		public bool IsReplay;

		public IRaceResult RaceOptions;

		public override void OnDisable2()
		{
			base.OnDisable2();
			// Both fields are cleared on disable, so the next entry uses only values set for it.
			this.RaceOptions = null;
			this.IsReplay = false;
		}

		public override void OnEnable2()
		{
			base.OnEnable2();
			RaceGameState raceState = State.GetState<RaceGameState>();
			raceState.Prepare(this.RaceOptions);
			raceState.SetReplayMode(true);
			RacePlayState playState = State.GetState<RacePlayState>();
			playState.ReplayMode = this.IsReplay;
			this.ChangeState<RacePlayState>();
		}
	}
}
