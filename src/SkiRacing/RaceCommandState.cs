using Magic.Game.Common;
using C = global::GameServer;
using U = global::StartMenu;

namespace SkiRacing
{
	public class RaceCommandState : State
	{
		protected virtual void GoToResults()
		{
			ChangeState(State.GetState<global::SkiRacing.RacePlayState>());
		}

		protected virtual void GoToRaceMenu()
		{
			ChangeState(State.GetState<global::StartMenu.StartMenuState>());
		}

		public RaceCommandState() : base()
		{
		}

		public override void OnChildClosed(ControlNode child)
		{
			base.OnChildClosed(child);
			global::Client.Screens.StateNetworkTransfer transfer = child as global::Client.Screens.StateNetworkTransfer;
			if (transfer != null && !transfer.GetIsDone())
			{
				RaceGameState race = State.GetState<RaceGameState>();
				global::GameServer.GetGhostCommand command = transfer.GetCommand<global::GameServer.GetGhostCommand>();
				if (command != null)
				{
					race.a(command.Owner);
					race.G();
					race.Dt = command.Ghosts;
				}
				global::GameServer.NewGameRequest command2 = transfer.GetCommand<global::GameServer.NewGameRequest>();
				if (command2 != null)
				{
					race.A(command2.GameId, command2.Duration);
					this.GoToResults();
					return;
				}
			}
			else
			{
				this.GoToRaceMenu();
			}
		}

		public override void OnEnable2()
		{
			base.OnEnable2();
			RaceGameState race = State.GetState<RaceGameState>();
			race.a(null);
			race.G();
			if (((global::Client.Screens.IRaceContext)race).GetRaceType() == Magic.Game.Common.User.RaceType.QUALIFYING)
			{
				State.GetState<global::Client.Screens.StateNetworkTransfer>().AddCommand(new global::GameServer.NewGameRequest(null, race.rW, (int)((global::Client.Screens.IRaceContext)race).GetWeather()));
				State.GetState<global::Client.Screens.StateNetworkTransfer>().AddCommand(new global::GameServer.GetGhostCommand(null, race.DU, race.Du, race.rW, (int)((global::Client.Screens.IRaceContext)race).GetWeather()));
			}
			else if (((global::Client.Screens.IRaceContext)race).GetRaceType() == Magic.Game.Common.User.RaceType.TOURNAMENT || ((global::Client.Screens.IRaceContext)race).GetRaceType() == Magic.Game.Common.User.RaceType.PRIVATETOURNAMENT)
			{
				bool flag = ((global::Client.Screens.IRaceContext)race).GetRaceType() == Magic.Game.Common.User.RaceType.PRIVATETOURNAMENT;
				State.GetState<global::Client.Screens.StateNetworkTransfer>().AddCommand(new global::GameServer.NewGameRequest(null, ((global::Client.Screens.IRaceContext)race).GetTournamentId(), flag));
				State.GetState<global::Client.Screens.StateNetworkTransfer>().AddCommand(new global::GameServer.GetGhostCommand(null, race.DU, race.Du, ((global::Client.Screens.IRaceContext)race).GetTournamentId(), flag));
			}
			this.AddChild<global::Client.Screens.StateNetworkTransfer>();
		}
	}
}
