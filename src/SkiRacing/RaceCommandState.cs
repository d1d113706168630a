/*
 * Starts a networked race. On enable it registers an empty ghost slot and starts the race. For
 * qualifying or tournament races it also queues a new-game request and a ghost request on the
 * shared network transfer state, then opens that state as a child. When the child closes,
 * OnChildClosed reads the replies back, loads the returned ghost and rankings, records the game id
 * and duration, and moves to RacePlayState. A closed child that is not a transfer, or a transfer
 * reporting done, leads to the start menu.
 */
using Magic.Game.Common;
using C = global::GameServer;
using U = global::StartMenu;

namespace SkiRacing
{
	public class RaceCommandState : State
	{
		protected virtual void GoToRace()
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
			// Replies are handled only when the closed child is a transfer whose GetIsDone is
			// false; if that transfer holds no NewGameRequest, no state change happens here.
			if (transfer != null && !transfer.GetIsDone())
			{
				RaceGameState race = State.GetState<RaceGameState>();
				global::GameServer.GetGhostCommand ghostCommand = transfer.GetCommand<global::GameServer.GetGhostCommand>();
				if (ghostCommand != null)
				{
					// The ghost owner is added and the race restarted before RankingEntries is set
					// from the returned ghost list.
					race.AddGhost(ghostCommand.Owner);
					race.StartRace();
					race.RankingEntries = ghostCommand.Ghosts;
				}
				global::GameServer.NewGameRequest newGame = transfer.GetCommand<global::GameServer.NewGameRequest>();
				if (newGame != null)
				{
					race.SetGame(newGame.GameId, newGame.Duration);
					this.GoToRace();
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
			race.AddGhost(null);
			race.StartRace();
			// Qualifying requests identify the race by track id and by weather cast to int;
			// tournament requests use the tournament id and a private flag. Any other race type
			// queues nothing, but the transfer child is still added.
			if (((global::Client.Screens.IRaceContext)race).GetRaceType() == Magic.Game.Common.User.RaceType.QUALIFYING)
			{
				State.GetState<global::Client.Screens.StateNetworkTransfer>().AddCommand(new global::GameServer.NewGameRequest(null, race.TrackId, (int)((global::Client.Screens.IRaceContext)race).GetWeather()));
				State.GetState<global::Client.Screens.StateNetworkTransfer>().AddCommand(new global::GameServer.GetGhostCommand(null, race.GhostMode, race.GhostParam, race.TrackId, (int)((global::Client.Screens.IRaceContext)race).GetWeather()));
			}
			else if (((global::Client.Screens.IRaceContext)race).GetRaceType() == Magic.Game.Common.User.RaceType.TOURNAMENT || ((global::Client.Screens.IRaceContext)race).GetRaceType() == Magic.Game.Common.User.RaceType.PRIVATETOURNAMENT)
			{
				bool isPrivate = ((global::Client.Screens.IRaceContext)race).GetRaceType() == Magic.Game.Common.User.RaceType.PRIVATETOURNAMENT;
				State.GetState<global::Client.Screens.StateNetworkTransfer>().AddCommand(new global::GameServer.NewGameRequest(null, ((global::Client.Screens.IRaceContext)race).GetTournamentId(), isPrivate));
				State.GetState<global::Client.Screens.StateNetworkTransfer>().AddCommand(new global::GameServer.GetGhostCommand(null, race.GhostMode, race.GhostParam, ((global::Client.Screens.IRaceContext)race).GetTournamentId(), isPrivate));
			}
			this.AddChild<global::Client.Screens.StateNetworkTransfer>();
		}
	}
}
