/*
 * Weather and race kinds that a race context reports; Weather also keys stored ghosts.
 */
namespace Magic.Game.Common.User
{
  public enum Weather
  {
    SUN,
    SNOW,
    ICE
  }

  public enum RaceType
  {
    TRAINING,
    QUALIFYING,
    TOURNAMENT,
    PRIVATETOURNAMENT,
    TOURNAMENT_CLOSED
  }
}
