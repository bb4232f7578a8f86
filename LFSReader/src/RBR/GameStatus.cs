/*
 * Names the numeric game-state codes that RBRManager compares with GameStateId.
 */
using Microsoft.Win32;
using System.Timers;

namespace RBR
{
    public enum GameStatus
    {
        Race = 1,
        PauseMenu = 2,
        RaceIntro = 10,
        EndOfRaceMenu = 9,
        Unknown = 999
    }
}
