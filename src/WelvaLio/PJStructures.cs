using System;
using System.Collections;
using System.Xml.Serialization;

namespace WelvaLio {
  // **************************************************

  /// <summary>
  /// Tile animation using different methods
  /// </summary>
  public class AnimationData {

    /// <summary>
    /// State of the animation
    /// </summary>
    public AnimStates inUse;

    /// <summary>
    /// max number of iterations forwards
    /// </summary>
    public int MaxIterations = 10;

    /// <summary>
    /// current number of iterations forwards
    /// </summary>
    public int iteration;
    /// <summary>
    /// Context dependent
    /// </summary>
    public int smear1;
    /// <summary>
    /// Context dependent
    /// </summary>
    public int smear2;
    /// <summary>
    /// Offsets & sizes
    /// </summary>
    public float DDX;
    public float DDY;
    public float DDH;
    public float DDW;
    /// <summary>
    /// Offsets & sizes
    /// </summary>
    public float DeltaX;
    public float DeltaY;
    public float DeltaZ;
    public float DeltaW;
    public float DeltaH;
    public float DeltaD;
    /// <summary>
    /// Type of animation
    /// </summary>
    public AnimDirections AnimType;
    /// <summary>
    /// Copy of StoneNr
    /// </summary>
    public int AnimStoneNr;
    /// <summary>
    /// Task
    /// </summary>
    public AnimTasks AnimTask;
    /// <summary>
    /// Draw tile being animated
    /// </summary>
    public bool doDrawTile;
    /// <summary>
    /// Animation leaves the tile to be drawn on the DX layer
    /// </summary>
    public bool bUniqueAnim;
  }

  /// <summary>
  /// Array of Animation Data
  /// </summary>
  public class AnimationArrayList : ArrayList {

    public void Add(AnimationData anim) {
      base.Add(anim);
    }

    public void Remove(AnimationData anim) {
      base.Remove(anim);
    }

    public override object this[int index] {
      get {
        return (AnimationData)base[index];
      }
      set {
        base[index] = value;
      }
    }
  }

  /// <summary>
  /// Displayable tile
  /// </summary>
  public class PJTiles {

    public PJTiles() {
      Reset();
    }

    /// <summary>
    /// State of the tiles
    /// </summary>
    [NonSerialized()]
    public PJTileStates State;

    public int X;
    public int Y;
    public int Z;
    public int StoneNr;
    public bool isSelected;
    public bool isMarked;
    public bool isDirty;

    [NonSerialized()]
    public AnimationArrayList AnimData = new AnimationArrayList();

    /// <summary>
    /// String representation of this object
    /// </summary>
    override public String ToString() {
      return IxroRia.JCh.Serialize(this);
    }

    /// <summary>
    /// Clear all data to initial state
    /// </summary>
    public void Reset() {
      StoneNr = 0;
      isDirty = true;
      isSelected = false;
      isMarked = false;
      X = Y = Z = 0;
      AnimData.Clear();
    }
    /// <summary>
    /// Setup the Tile
    /// </summary>
    public int Create(int iStoneNr, int x, int y, int z) {
      StoneNr = iStoneNr;
      X = x;
      Y = y;
      Z = z;
      isDirty = true;
      AddAnimation(AnimTasks.NEWSTONE);
      return StoneNr;
    }

    /// <summary>
    /// Flash
    /// </summary>
    public bool Flash() {
      if (StoneNr == 0) {
        return false;
      }
      isMarked = false;
      isSelected = false;
      isDirty = true;
      AddAnimation(AnimTasks.FLASHSTONE);
      return true;
    }

    /// <summary>
    /// Make Tile disappear in animation
    /// </summary>
    public bool Delete(AnimDirections Type) {
      isMarked = false;
      isSelected = false;
      isDirty = false;
      AddAnimation(AnimTasks.DELETESTONE, Type, true);
      StoneNr = 0;
      return true;
    }

    /// <summary>
    /// Select tile
    /// </summary>
    public int Select() {
      if (StoneNr == 0) {
        return 0;
      }
      isSelected = true;
      isDirty = true;
      AddAnimation(AnimTasks.SELECTSTONE);
      return StoneNr;
    }

    /// <summary>
    /// Unselect tile
    /// </summary>
    public int Unselect() {
      if (StoneNr == 0) {
        return 0;
      }
      isSelected = false;
      isDirty = true;
      return StoneNr;
    }

    /// <summary>
    /// Mark Tile for showing in dim color
    /// </summary>
    public int Mark(AnimDirections Type) {
      if (StoneNr == 0) {
        return 0;
      }
      isMarked = true;
      isDirty = true;
      AddAnimation(AnimTasks.MARKSTONE, Type, false);
      return StoneNr;
    }

    /// <summary>
    /// Unmark Tile
    /// </summary>
    public int Unmark() {
      if (StoneNr == 0) {
        return 0;
      }
      isMarked = false;
      isDirty = true;
      return StoneNr;
    }

    /// <summary>
    /// Blink (used in game end display)
    /// </summary>
    public bool Blink(int X, int Y, int Z, int Score) {
      this.X = X;
      this.Y = Y;
      this.Z = Z;
      isMarked = false;
      isSelected = false;
      isDirty = true;
      StoneNr = 1000 + Score;
      AddAnimation(AnimTasks.BLINKSTONE, 0, true);
      StoneNr = 0;
      return true;
    }

    public int AddAnimation(AnimTasks Task) {
      return AddAnimation(Task, 0, false);
    }

    public int AddAnimation(AnimTasks Task, AnimDirections Type, bool bUni) {
      AnimationData ad = new AnimationData();
      ad.inUse = AnimStates.STARTED;
      ad.iteration = 0;
      ad.bUniqueAnim = bUni;
      ad.AnimTask = Task;
      ad.AnimType = Type;
      ad.AnimStoneNr = StoneNr;
      AnimData.Add(ad);
      return AnimData.Count;
    }
  }

  /// <summary>
  /// The core data
  /// </summary>
  [XmlRoot("PJGameState", Namespace = "http://www.tilegame.example/PJGameStates", IsNullable = true)]
  public class PJGameState {
    /// <summary>
    /// Turn in a show
    /// </summary>
    public GameStatusFlags TITSHOW;
    /// <summary>
    /// Mode (Tourny, Practise etc)
    /// </summary>
    public GameModis CurrentMode;
    /// <summary>
    /// Number of players
    /// </summary>
    public int mPlayers;
    /// <summary>
    /// List of players
    /// </summary>
    [NonSerialized()]
    public PJPlayer[] Player;
    /// <summary>
    /// Curretnplayer
    /// </summary>
    public PJPlayer mePlayer;
    /// <summary>
    /// Player's turn
    /// </summary>
    public int chalwer;
    /// <summary>
    /// Initial Level
    /// </summary>
    public int InitStartLevel;
    /// <summary>
    /// Current Level
    /// </summary>
    public int CurrentLevel;
    /// <summary>
    /// Original number of stones in layout
    /// </summary>
    public int orgStonesLeft;
    /// <summary>
    /// Remaining stones in layout
    /// </summary>
    public int StonesLeft;
    /// <summary>
    /// maximum seconds allowed to take doing a move
    /// </summary>
    public int SecondsAllowed;
    /// <summary>
    /// State of tiles
    /// </summary>
    public byte[] Tiles;
    /// <summary>
    /// Table with scores
    /// </summary>
    public IxroRia.JCScores ScoreBoard = null;

    // Layout coordinates
    /// <summary>
    /// number of possible Tiles across (X dimension)
    /// </summary>
    public byte LayoutX;
    /// <summary>
    /// number of possible Tiles across (Y dimension)
    /// </summary>
    public byte LayoutY;
    /// <summary>
    /// Number of tile slots in the layout
    /// </summary>
    public int TilesField;
    /// <summary>
    /// Has the game just started?
    /// </summary>
    public bool JustStarted = true;
    //setuop info
    /// <summary>
    /// path to settings
    /// </summary>
    [NonSerialized()]
    protected string SettingsPath = "";
    /// <summary>
    /// path to user profile
    /// </summary>
    [NonSerialized()]
    protected string UserPath = "";

    public PJGameState() {
    }

    /// <summary>
    /// String representation of this object
    /// </summary>
    override public String ToString() {
      return IxroRia.JCh.Serialize(this);
    }

    /// <summary>
    /// Constructor with paths
    /// </summary>
    public PJGameState(String tSettingsPath, String tUserPath, IxroRia.DeviceTypes DevType) {
      SettingsPath = tSettingsPath;
      UserPath = tUserPath;
      if (!this.Load()) {
        this.SetDefaults(DevType);
      } else {
        ScoreBoard.InitScores(SettingsPath, "WelvaLio", "{00000000-0000-0000-0000-000000000000}", DevType);
        if (TITSHOW == GameStatusFlags.GAMERUNS) {
          for (int pIndex = 0; pIndex < mPlayers; pIndex++) {
            if (Player[pIndex].ScoreRecord.SessionGUID.Length > 0) {
              ScoreBoard.UpdatePresence(Player[pIndex].ScoreRecord, IxroRia.WebGameFrame.WGFPresenceStates.Playing, true);
            }
          }
        } else {
          ScoreBoard.SignIn(CurrentPlayer().ScoreRecord, IxroRia.WebGameFrame.WGFPresenceStates.Online, true);
        }
      }
    }

    /// <summary>
    /// Return PlayerData structure given PlayerIndex
    /// </summary>
    public PJPlayer CurrentPlayer() {
      if (Player.Length <= chalwer) {
        return null;
      }
      return Player[chalwer];
    }

    /// <summary>
    /// Return count of active players
    /// </summary>
    public int GetAlives() {
      int alives = 0;
      for (int ii = 0; ii < mPlayers; ii++) {
        if (Player[ii] != null && Player[ii].isAlive) {
          alives++;
        }
      }
      return alives;

    }

    public bool InitTileState(int howMany) {
      TilesField = howMany;
      Tiles = new byte[howMany];
      this.Tiles.Initialize();
      return true;
    }

    public int SetTileTo(int TileNr, byte Value) {
      if (TileNr >= TilesField) {
        return 0;
      }
      Tiles[TileNr] = Value;
      return Value;
    }

    public void SetDefaults(IxroRia.DeviceTypes DevType) {
      this.TITSHOW = GameStatusFlags.GAMESTART;
      mPlayers = 1;
      Player = new PJPlayer[mPlayers];
      for (int ii = 0; ii < mPlayers; ii++) {
        Player[ii] = new PJPlayer();
      }
      ScoreBoard = new IxroRia.JCScores();
      ScoreBoard.InitScores(SettingsPath, "WelvaLio", "{00000000-0000-0000-0000-000000000000}", DevType);
    }

    /// <summary>
    /// Save data to XML format file
    /// </summary>
    public bool Save() {
      bool rVal = true;
      try {
        mePlayer = Player[chalwer];
        chalwer = 0;
        mPlayers = 1;
        Player[0] = mePlayer;
        System.IO.FileStream fsw = new System.IO.FileStream(UserPath + "\\WelvaLio.state", System.IO.FileMode.Create, System.IO.FileAccess.Write);
        using (System.IO.StreamWriter stws = new System.IO.StreamWriter(fsw)) {
          stws.Write(this);
        }
      } catch (Exception) {
        rVal = false;
      }
      return rVal;
    }

    /// <summary>
    /// Load data from XML format file
    /// </summary>
    public bool Load() {
      bool rVal = true;
      System.IO.FileStream fs = null;
      try {
        System.IO.FileInfo fi = new System.IO.FileInfo(UserPath + "\\WelvaLio.state");
        if (fi.Exists) {
          fs = fi.OpenRead();
          System.Xml.XmlTextReader reader = new System.Xml.XmlTextReader(fs);
          reader.XmlResolver = null;

          JCHelpers.DeSerialize(reader, this);
          reader.Close();
          Player = new PJPlayer[mPlayers];
          for (int ii = 0; ii < mPlayers; ii++) {
            Player[ii] = new PJPlayer();
          }
          Player[0] = mePlayer;
        } else {
          rVal = false;
        }
      } catch (Exception) {
        rVal = false;
      } finally {
        if (fs != null) {
          fs.Close();
        }
      }
      return rVal;
    }
  }

  /// <summary>
  /// Defaults
  /// </summary>
  [XmlRoot("PJGameDefaults", Namespace = "http://www.tilegame.example/PJGameDefaults", IsNullable = true)]
  public class PJGameDefaults {
    public IxroRia.DeviceTypes DeviceType;
    [NonSerialized()]
    public String SettingsPath = "";
    [NonSerialized()]
    public String UserPath = "";
    [NonSerialized()]
    public int yChar = 20;
    public int LayoutMaxX = 18;
    public int LayoutMaxY = 8;
    public int SkillLevel;
    public int MinPieceFactor;
    public int MaxSecs;
    public int DefPoints;
    public GameModis GameMode = GameModis.PL_TOURN;
    public int StartRound = 1;
    public int ShowToolbars = 1;
    public bool SoundOn = true;
    public bool AllowHelps = true;
    public bool AllowNextRound = true;
    public bool ShowStoneTips = false;
    public bool Zwischenspiel = true;
    public bool ShowStartDlg = true;
    public bool AutoScale = true;
    public bool ShowScore = true;
    public TileSetNames DEFLevelFile;
    public bool MyPicBackground = true;
    public bool MyPicTiles = false;
    public bool RandomLevel = true;
    public bool UpdateStartLevel = true;
    public bool KidsMode;

    public PJGameDefaults() {
    }

    /// <summary>
    /// String representation of this object
    /// </summary>
    override public String ToString() {
      return IxroRia.JCh.Serialize(this);
    }

    /// <summary>
    /// Contructor with parameter
    /// </summary>
    public PJGameDefaults(IxroRia.DeviceTypes iDeviceType, String tSettingsPath, String tUserPath) {
      this.DeviceType = iDeviceType;
      this.SettingsPath = tSettingsPath;
      this.UserPath = tUserPath;
      if (!this.Load()) {
        this.SetDefaults();
      }
    }

    /// <summary>
    /// Save data to XML format file
    /// </summary>
    public bool Save() {
      bool rVal = true;
      try {
        System.IO.FileStream fsw = new System.IO.FileStream(UserPath + "\\WelvaLio.config", System.IO.FileMode.Create, System.IO.FileAccess.Write);
        using (System.IO.StreamWriter stw = new System.IO.StreamWriter(fsw)) {
          stw.Write(this);
        }
      } catch (Exception) {
        rVal = false;
      }
      return rVal;
    }

    /// <summary>
    /// Load data from XML format file
    /// </summary>
    public bool Load() {
      bool rVal = true;
      System.IO.FileStream fs = null;
      try {
        System.IO.FileInfo fi = new System.IO.FileInfo(UserPath + "\\WelvaLio.config");
        if (fi.Exists) {
          fs = fi.OpenRead();
          System.Xml.XmlTextReader reader = new System.Xml.XmlTextReader(fs);
          reader.XmlResolver = null;
          JCHelpers.DeSerialize(reader, this);
          reader.Close();
        } else {
          rVal = false;
        }
      } catch (Exception ex) {
        ex.ToString();
        rVal = false;
      } finally {
        if (fs != null) {
          fs.Close();
        }
      }
      return rVal;
    }

    /// <summary>
    /// Set up game with hard coded initial values
    /// </summary>
    public void SetSkills() {
      switch (SkillLevel) {
        case 0:
          MinPieceFactor = 2;
          DefPoints = 5;
          MaxSecs = 50;
          break;
        case 1:
          MinPieceFactor = 4;
          DefPoints = 10;
          MaxSecs = 30;

          break;
        default:
          MinPieceFactor = LayoutMaxX * LayoutMaxY;
          DefPoints = 15;
          MaxSecs = 10;
          break;
      }
    }

    /// <summary>
    /// Set up game with hard coded initial values
    /// </summary>
    public void SetDefaults() {
      this.AllowHelps = true;
      this.AllowNextRound = false;
      this.AutoScale = true;
      this.ShowStartDlg = true;
      this.ShowStoneTips = false;
      this.ShowToolbars = 1;
      this.SoundOn = true;
      this.Zwischenspiel = true;
      this.MyPicBackground = true;
      this.MyPicTiles = false;
      this.yChar = 20;
      switch (this.DeviceType) {
        case IxroRia.DeviceTypes.CEP_SMARTPHONEV1:
        case IxroRia.DeviceTypes.CEP_SMARTPHONEV2:
          LayoutMaxX = 6;
          LayoutMaxY = 6;
          break;
        case IxroRia.DeviceTypes.CEP_POCKETPC:
        case IxroRia.DeviceTypes.CEP_POCKETPC03:
        case IxroRia.DeviceTypes.CEP_POCKETPC05:
        case IxroRia.DeviceTypes.CEP_POCKETPC053D:
          LayoutMaxX = 8;
          LayoutMaxY = 8;
          break;
        default:
          LayoutMaxX = 18;
          LayoutMaxY = 8;
          break;
      }
      this.SkillLevel = 1;
      SetSkills();
      this.GameMode = GameModis.PL_TOURN;
      this.ShowScore = true;
      this.StartRound = 1;
      this.DEFLevelFile = new TileSetNames("", 0, "", "");
      System.IO.DirectoryInfo fDir = new System.IO.DirectoryInfo(SettingsPath);
      try {
        foreach (System.IO.FileSystemInfo fi in fDir.GetFileSystemInfos()) {
          if (fi.Extension.ToUpper() == ".TILESET") {
            System.IO.FileStream sta = null;
            try {
              sta = new System.IO.FileStream(fi.FullName, System.IO.FileMode.Open, System.IO.FileAccess.Read);
              System.Xml.XmlTextReader reader = new System.Xml.XmlTextReader(sta);
              reader.XmlResolver = null;
              DEFLevelFile.TileSetName = IxroRia.JCh.XMLGetTagValueByName(reader, "Name");
              if (DEFLevelFile.TileSetName.Length == 0) {
                DEFLevelFile.TileSetName = "No Name";
              }
              reader.Close();
              String FilePathBaseName = "WelvaLio_";
              if (fi.Name.StartsWith(FilePathBaseName)) {
                DEFLevelFile.ID = IxroRia.JCh.CLng(fi.Name.Substring(FilePathBaseName.Length, fi.Name.Length - (FilePathBaseName.Length + (".Tileset".Length))));
              } else {
                DEFLevelFile.ID = 0;
              }
              DEFLevelFile.Path = this.SettingsPath + "\\" + fi.Name;
              DEFLevelFile.LastUpdate = fi.LastWriteTime.ToShortDateString();
              break;
            } catch (Exception) {
              if (sta != null) {
                sta.Close();
              }
            }
          }
        }
      } catch (System.IO.DirectoryNotFoundException) {
        System.IO.Directory.CreateDirectory(SettingsPath);
      }
    }
  }
}
