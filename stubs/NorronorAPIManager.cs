// Stand-in for the game portal's API (NorronorAPIManager): the game is never running on the portal here, and the highscores handed to it are recorded and printed. Not the real portal API.
using System.Collections.Generic;
using UnityEngine;

public class NorronorAPIManager : MonoBehaviour
{
    public class HighscoreData
    {
        public uint score;
        public string mode;

        public HighscoreData(uint score, string mode)
        {
            this.score = score;
            this.mode = mode;
        }
    }

    /// <summary>
    /// Every score handed to SaveHighscore, in order.
    /// </summary>
    public List<int> savedHighscores = new List<int>();

    public static bool IsOnNorronor()
    {
        return false;
    }

    private void SaveHighscore(int score)
    {
        savedHighscores.Add(score);
        Debug.Log("NorronorAPIManager: SaveHighscore " + score);
    }

    private void ShowHighscores(HighscoreData data)
    {
        Debug.Log("NorronorAPIManager: ShowHighscores score " + data.score + " mode \"" + data.mode + "\"");
    }
}
