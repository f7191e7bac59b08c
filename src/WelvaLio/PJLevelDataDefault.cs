using WelvaLio.com.welvalio;

namespace WelvaLio
{
    public partial class PJLevelData
    {
        /// <summary>
        /// The internal default level: every field holds a tile, so each device's layout
        /// (6x6, 8x8, 18x8) is filled with an even number of tiles.
        /// </summary>
        private void CreateDefaultLevel()
        {
            LevelDefinitions level = new LevelDefinitions();
            level.LevelName = "Default";
            level.PicIDs = new long[(int)ImageIDs.MAX];
            level.SndIDs = new long[(int)SoundIDs.MAX];
            level.LevelRows = new string[] { "111111" };
            tsLevelData.Levels = new LevelDefinitions[] { level };
        }
    }
}
