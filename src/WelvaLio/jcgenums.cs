namespace WelvaLio
{
    #region GAME enums
    public enum SoundIDs
    {
        ABOUT = 0,
        BIGSTONE,
        ENDROUND,
        GONG,
        HELP,
        HISCORE,
        NEWROUND,
        NOSTONE,
        SELECTSTONE,
        UNDOSTONE,
        WRONGSTONE,
        HOVER,
        MAX
    };

    public enum GameModis
    {
        PL_SOLIT = 0,   //solitaire mode
        PL_TOURN,       //tournament mode
        PL_CHALL,       //2 player challenge
        NA_GAME         //no game yet
    };

    public enum AnimTasks
    {
        NEWSTONE = 1,
        DELETESTONE,
        MARKSTONE,
        SHOWSTONE,
        SELECTSTONE,
        FLASHSTONE,
        DRAWBACK,
        BLINKSTONE
    };

    public enum AnimStates
    {
        UNUSED = 0,
        INANIM,     //object is playing an animation
        ENDED,      //object ended animation => can be deleted
        ENDING,     //animation is going close to its end (for smooth transition)
        STARTED     //animation has just been started
    };

    public enum AnimDirections
    {
        LEFT = 1,
        RIGHT,
        UP,
        DOWN,
        IMPLODE
    };

    public enum ImageIDs
    {
        TILEPIC = 0,
        BACKPIC,
        STARTPIC,
        BLINKPIC,
        MAX
    };

    public enum PJMeshTypes : byte
    {
        Tile = 1,
        Background = 2,
        ScoreBall = 3
    };

    public enum MPGameTypes : byte
    {
        AllAtOnce = 0,
        RoundRobin = 1,
        Domination = 2
    };

    public enum PJTileStates
    {
        EMPTY = 0,      //empty space, nothing
        SOLID,          //solid stone - ready to play
        DELETED,        //deleted (dissappeared after a legal move was found)
        MARKED,         //stone is selected (means the player selected a stone but it is no complete
        SELECTED        //field is selected the put a stone over it
    }

    public enum GameStatusFlags
    {
        GAMESTART = 0,
        GAMEPAUSED,
        GAMERUNS,
        GAMEENDING,
        GAMEMPSTART,
        GAMEWAITING,
        GAMEENIT
    }

    public enum MoveTypes : byte
    {
        none = 0,
        Flash=1,
        Mark = 2,
        Unmark = 3,
        Select = 4,
        Create= 5
    }
    #endregion

    //These player states are identical to the WebGameFrame.WGFPresenceStates
    namespace com.welvalio
    {
        [System.Xml.Serialization.XmlType(Namespace = "http://welvalio.com/")]
        public enum PresenceStates
        {
            Offline = 0,
            Online = 1,
            Playing = 2,
            Busy = 3,
            Away = 4
        }
    }
}
