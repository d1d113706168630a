using b;
using UnityEngine;
using Magic.Gui.Unity.Controls;
using Magic.Game.Common.User;
using Client.Screens;
using GameServer;
using Network;
using Magic.Game.Common.Profile;
using System.Xml.Serialization;
using Tuning;

namespace SkiRacing
{
    public class RaceSetupState : State
    {
        public RaceSetupState()
        {
        }

        public override void OnChildClosed(ControlNode child)
        {
            base.OnChildClosed(child);
            StateNetworkTransfer transfer = child as StateNetworkTransfer;
            if (transfer != null && transfer.GetIsDone() == false)
            {
                RaceGameState raceState = State.GetState<RaceGameState>();
                RaceFinishedState finishedState = State.GetState<RaceFinishedState>();
                GetRankingCommand command = transfer.GetCommand<GetRankingCommand>();
                if (command != null)
                {
                    finishedState.NationalRankings = command.TopEntries;
                    finishedState.InternationalRankings = command.ExtraEntries;
                }
                GetGhostCommand command2 = transfer.GetCommand<GetGhostCommand>();
                if (command2 != null)
                {
                    raceState.AddGhost(command2.Owner);
                    raceState.RankingEntries = command2.Ghosts;
                }
                NewGameRequest command3 = transfer.GetCommand<NewGameRequest>();
                if (command3 != null)
                {
                    raceState.SetGame(command3.GameId, command3.Duration);
                }
                SendGameRequest command4 = transfer.GetCommand<SendGameRequest>();
                if (command4 != null)
                {
                    finishedState.BonusCode = command4.ResultCode;
                    finishedState.PendingMessages = command4.Warnings;
                    finishedState.PendingMessage = command4.Note;
                    finishedState.CompetitionIds = command4.ResultValues;
                    ChangeState(State.GetState<RaceFinishedState>());
                    return;
                }
            }
            ChangeState(State.GetState<RaceFinishedState>());
        }

        public override void OnEnable2()
        {
            base.OnEnable2();
            RaceGameState raceState = State.GetState<RaceGameState>();
            SendGameRequest.GameData param;
            param = default(SendGameRequest.GameData);
            
            RaceData startIntent = raceState.CurrentTrack().PlayerSkier.RaceResult;
            if (startIntent.Credit == 0)
            {
                AppLog.Error("Credit in race data is 0", null);
            }
            param.Credit = startIntent.Credit;
            param.Data = startIntent.Serialize();
            param.Time = startIntent.FinalTime;
            State.GetState<StateNetworkTransfer>().AddCommand(new SendGameRequest(null, param));
            if (((IRaceContext)raceState).GetRaceType() == RaceType.QUALIFYING)
            {
                State.GetState<StateNetworkTransfer>().AddCommand(new GetRankingCommand((State)null, raceState.TrackId, (int)((IRaceContext)raceState).GetWeather(), 9));
                State.GetState<StateNetworkTransfer>().AddCommand(new NewGameRequest((State)null, raceState.TrackId, (int)((IRaceContext)raceState).GetWeather()));
                State.GetState<StateNetworkTransfer>().AddCommand(new GetGhostCommand((State)null, raceState.GhostMode, raceState.GhostParam, raceState.TrackId, (int)((IRaceContext)raceState).GetWeather()));
            }
            else if (((IRaceContext)raceState).GetRaceType() == RaceType.TOURNAMENT || ((IRaceContext)raceState).GetRaceType() == RaceType.PRIVATETOURNAMENT)
            {
                bool isPrivateTournament = (((IRaceContext)raceState).GetRaceType() == RaceType.PRIVATETOURNAMENT);
                State.GetState<StateNetworkTransfer>().AddCommand(new GetRankingCommand((State)null, ((IRaceContext)raceState).GetTournamentId(), 9));
                State.GetState<StateNetworkTransfer>().AddCommand(new NewGameRequest((State)null, ((IRaceContext)raceState).GetTournamentId(), isPrivateTournament));
                State.GetState<StateNetworkTransfer>().AddCommand(new GetGhostCommand((State)null, raceState.GhostMode, raceState.GhostParam, ((IRaceContext)raceState).GetTournamentId(), isPrivateTournament));
            }
            AddChild<StateNetworkTransfer>();
            raceState.SetGame(0, 0f);
            raceState.AddGhost((string)null);
        }
    }
}
