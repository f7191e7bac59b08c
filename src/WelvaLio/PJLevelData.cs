/*
 * Loads a tile set of levels, pictures and sounds, and turns one level into a grid of tiles for
 * play. Load takes the tile set from a cached file found by ID, from a download the user agrees
 * to, from a given path, or from a built-in default, and then sets the level count, pictures and
 * sounds. Start picks the first level. InitLayout reads that level's rows into Layouts,
 * SetStoneBoundaries finds the occupied rectangle and counts its cells, and InitializeTileSet
 * deals stone numbers into currentTileSet and GameState.Tiles. GetTile, GetTileNr and DeleteTile
 * take coordinates relative to that rectangle and shift them by sx1/sy1, while pictures and sounds
 * sit in arrays indexed by ImageIDs and SoundIDs.
 */
using System;
using System.Collections;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Serialization;

using WelvaLio.com.welvalio;
using IxroRia;

namespace WelvaLio
{
    public partial class PJLevelData
    {
        public PJGameDefaults GameDefaults;
        public PJGameState GameState;

        /// <summary>
        /// Tile set in use. Load replaces it; when nothing usable loads, it becomes a new TileSet
        /// that CreateDefaultLevel fills.
        /// </summary>
        protected TileSet tsLevelData;
        /// <summary>
        /// One digit per grid cell, stored row-major at y*width+x, read by InitLayout. Every
        /// nonzero cell can receive a stone in InitializeTileSet.
        /// </summary>
        protected int[] Layouts;

        /// <summary>
        /// Set to 1 for the internal default, otherwise to the length of the tile set's Levels.
        /// Used as a modulus, so CurrentLevel can grow past it and the levels repeat.
        /// </summary>
        public int      MAXROUNDS;      //Anzahl der verfuegbaren Level
        /// <summary>
        /// Width and height of the occupied rectangle, set by SetStoneBoundaries as an exclusive
        /// end minus a start.
        /// </summary>
        public int      LevelSizeX;     //X-Groesse des Levels 
        public int      LevelSizeY;      //Y-Groesse des Levels
        /// <summary>
        /// Top-left corner of the occupied rectangle. GetTile, GetTileNr and DeleteTile add these
        /// to their coordinates.
        /// </summary>
        public int      sx1;
        public int      sy1;
        public int      MinPiece;       //Minimale piecesrate
        /// <summary>
        /// One PJTiles per grid cell, indexed like Layouts and GameState.Tiles.
        /// </summary>
        public PJTiles[] currentTileSet; //Tile Feld

        /// <summary>
        /// Set in InitLevel to the tile picture's width divided by 7 and height divided by 6, so a
        /// 700x600 picture gives 100 and 100.
        /// </summary>
        public int      STOX;
        public int      STOY;
        /// <summary>
        /// Picture IDs inside the tile set. A level value of 0 falls back to the tile set's own ID.
        /// </summary>
        public long     BackPic;
        public long     TilePic;
        public Bitmap[] TileSetImages;

        public TileSetSounds[] TileSetSounds;

        public bool     isBackgroundTiled;

        /// <summary>
        /// Taken from the level's StartStone, or 0..41 at random when that is zero.
        /// InitializeTileSet multiplies it by 4 to pick where in its 144-entry table dealing
        /// starts.
        /// </summary>
        protected int   lStartStone;

        /// <summary>
        /// The order matters. Load reads GameDefaults.DEFLevelFile and SettingsPath, fills
        /// TileSetImages and TileSetSounds, and InitSounds reads GameState.TITSHOW, so all four
        /// must exist before Load runs.
        /// </summary>
        public PJLevelData(DeviceTypes DeviceType, string AppPath, string UserPath)
        {
            this.GameDefaults = new PJGameDefaults(DeviceType, AppPath, UserPath);
            this.TileSetImages = new Bitmap[(int)ImageIDs.MAX];
            TileSetSounds = new TileSetSounds[(int)SoundIDs.MAX];
            this.GameState = new PJGameState(AppPath, UserPath, DeviceType);
            // An empty path makes Load use the default level file recorded in GameDefaults.
            if(!Load(""))
                this.GameState.SetDefaults(DeviceType);
        }

        /// <summary>
        /// Returns null when the file does not exist or when opening or deserializing throws. The
        /// finally block closes the stream in both cases.
        /// </summary>
        private static TileSet LoadTileSetFromDisk(string path)
        {
            FileStream       levelfile = null;
            TileSet          res = null;
            try
            {
                FileInfo myFile;
                myFile = new FileInfo(path);
                if(myFile.Exists)
                {
                    levelfile = myFile.OpenRead();
                    res = new TileSet();
                    XmlTextReader reader = new XmlTextReader(levelfile);
                    JCHelpers.DeSerialize(reader, res);
                    reader.Close();
                }
            }
            catch(Exception)
            {
                res = null;
            }
            finally
            {
                if(levelfile != null)
                    levelfile.Close();
            }
            return res;
        }

        public bool Load(string Path)
        {
            // IDnum always starts at 0, so the default file is taken only when Path is empty, and
            // its ID then decides whether the cache or the service is used.
            long IDnum = 0;
            // Without a LastUpdate on the default file, the server date stays at the current time.
            DateTime myServerDate = DateTime.Now;
            bool lTileSetLoaded=false;
            bool lCacheIsOld=false;

            //check if there is a default file defined and try to load it
            if(Path.Length == 0 && IDnum == 0 && GameDefaults.DEFLevelFile != null)
            {
                Path = GameDefaults.DEFLevelFile.Path;
                IDnum = GameDefaults.DEFLevelFile.ID;
                if(GameDefaults.DEFLevelFile.LastUpdate != null && GameDefaults.DEFLevelFile.LastUpdate.Length > 0)
                    myServerDate = DateTime.Parse(GameDefaults.DEFLevelFile.LastUpdate);
            }

            //see if we have an ID to check first
            if(IDnum > 0)
            {
                // The cache file name is built from the ID. The download branch writes to the same
                // name, so a later Load finds it.
                string n = GameDefaults.SettingsPath + @"\WelvaLio_" + IDnum + ".TileSet";
                if(File.Exists(n))
                {
                    // Only the date part of the write time is kept. A file written at 15:30
                    // compares as midnight of that day, so a server date later that same day, such
                    // as DateTime.Now, still marks the cache as old.
                    DateTime myFileDate = DateTime.Parse(File.GetLastWriteTime(n).ToShortDateString());
                    //check if file in cash is older than the one on server
                    if(DateTime.Compare(myServerDate, myFileDate) > 0)
                    {
                        lTileSetLoaded = false;
                        lCacheIsOld = true;
                        // Either way the date is now the cache date, and it is recorded as
                        // LastUpdate at the end of Load.
                        myServerDate = myFileDate;
                    }
                    else
                    {
                        myServerDate = myFileDate;
                        tsLevelData = LoadTileSetFromDisk(n);
                        if(tsLevelData != null)
                            lTileSetLoaded = true;
                    }
                }
                // The user is asked when no usable cache exists or when the cache is old. The
                // question text differs between the two cases.
                if(lTileSetLoaded == false || lCacheIsOld)
                {
                    string myQuestion="";
                    if(lCacheIsOld)
                        myQuestion="There is an updated version of your current Tileset available on tileset-service.example. Do you want to download it now?";
                    else
                        myQuestion="You selected a new Tileset that has to be downloaded from the internet. Depending on your connection speed this can take a while. In case you are not online right now, WelvaLio will try to establish a connection to the internet automatically. Do you want to continue?";
                    PJBaseDialog QuestionDlg = new PJBaseDialog(myQuestion);
                    if(QuestionDlg.ShowDialog() == DialogResult.OK)
                    {
                        // The dialog that was just closed is reused as a modeless progress window.
                        // DoEvents lets it repaint before the blocking download starts.
                        Application.DoEvents();
                        QuestionDlg.GFQuestionLabel.Text = "Downloading, please wait...";
                        QuestionDlg.Text = "Downloading...";
                        QuestionDlg.NoButtonHide();
                        QuestionDlg.YesButtonHide();
                        QuestionDlg.Show();
                        Application.DoEvents();
                        ws  service = new ws();
                        service.Url = "http://updates.tileset-service.example/ws.asmx";
                        // Path now holds the service address, so DEFLevelFile records it. Because
                        // IDnum is nonzero, the path branch below is skipped.
                        Path = service.Url;
                        // The timeout is in milliseconds, so 60000 means 60 seconds.
                        service.Timeout = 60000;
                        try
                        {
                            // A null result counts as not loaded. A tile set without Levels gets
                            // CreateDefaultLevel before it is cached.
                            tsLevelData = service.DownloadTileSet(IDnum);
                            service = null;
                            lTileSetLoaded = true;
                            if(tsLevelData == null)
                            {
                                lTileSetLoaded = false;
                            }
                            else
                            {
                                if(tsLevelData.Levels == null)
                                    CreateDefaultLevel();

                                QuestionDlg.GFQuestionLabel.Text = "Caching to Disk, please wait...";
                                Application.DoEvents();
                                FileStream       levelfile = new FileStream(GameDefaults.SettingsPath + @"\WelvaLio_" + IDnum + ".TileSet", FileMode.Create, FileAccess.Write);
                                StreamWriter     sw = new StreamWriter(levelfile);
                                sw.Write(tsLevelData);
                                sw.Close();
                            }
                        }
                        catch(Exception e)
                        {
                            string s = e.Message;
                        }
                        QuestionDlg.Close();
                    }
                    else
                    {
                        // When the user declines, an old cache is still loaded and counts as
                        // success if it reads. With no cache, nothing is loaded and the default is
                        // used below.
                        if(lCacheIsOld)
                            tsLevelData = LoadTileSetFromDisk(n);
                        lTileSetLoaded = lCacheIsOld && tsLevelData != null;
                    }
                }
            }

            //else we use the path to load the file
            if(!lTileSetLoaded && IDnum == 0 && Path != null && Path.Length > 0 && File.Exists(Path))
            {
                myServerDate = File.GetCreationTime(Path);
                tsLevelData = LoadTileSetFromDisk(Path);
                if(tsLevelData != null)
                    lTileSetLoaded = true;
            }
            System.GC.Collect();

            //well if we can't load one from the path provided we better
            //use the internal default we have created
            if(tsLevelData == null || lTileSetLoaded==false || tsLevelData.Levels == null)
            {
                tsLevelData = new TileSet();

                // this is the internal default
                this.GameDefaults.DEFLevelFile = new TileSetNames("Default", 0, GameDefaults.SettingsPath, "");
                this.MAXROUNDS = 1;
                tsLevelData.PicIDs = new long[(int)ImageIDs.MAX];
                tsLevelData.SndIDs = new long[(int)SoundIDs.MAX];
                this.BackPic = 0;
                tsLevelData.Name = "Internal Default TileSet";
                // With no TBMs, GetImage finds no picture, so InitLevel falls back to user
                // pictures or embedded resources.
                tsLevelData.TBMs = null;
                CreateDefaultLevel();
                lTileSetLoaded = true;
            }
            else
            {
                // Records name, ID, source path or service address, and date, so the next Load("")
                // can find the same tile set again.
                this.GameDefaults.DEFLevelFile = new TileSetNames(tsLevelData.Name, IDnum, Path, myServerDate.ToShortDateString());
                this.MAXROUNDS = tsLevelData.Levels.Length;
                this.BackPic = tsLevelData.PicIDs[(int)ImageIDs.BACKPIC];
                this.TilePic = tsLevelData.PicIDs[(int)ImageIDs.TILEPIC];
                GetImage(tsLevelData.PicIDs[(int)ImageIDs.STARTPIC], ImageIDs.STARTPIC);
                InitSounds(tsLevelData);
            }
            // Both branches above leave lTileSetLoaded true.
            return lTileSetLoaded;
        }

        /// <summary>
        /// Resets the round counters, picks the first level and sets TITSHOW to GAMESTART.
        /// InitSounds picks per-level sounds only while TITSHOW is GAMERUNS.
        /// </summary>
        public bool Start()
        {
            this.GameState.CurrentLevel = 0;
            this.GameState.chalwer = 0;
            this.GameState.StonesLeft = 0;
            this.GameState.JustStarted = true;

            GetFirstLevel();
            GameState.InitStartLevel = GameState.CurrentLevel;
            GameState.TITSHOW = GameStatusFlags.GAMESTART;
            return true;
        }

        /// <summary>
        /// Old tiles get their animations cleared before the array is replaced. Every cell then
        /// gets a fresh PJTiles and a zeroed Layouts entry.
        /// </summary>
        public bool InitLayout(int LayoutMaxX, int LayoutMaxY)
        {
            if(currentTileSet != null)
            {
                ClearAnimations(false);
            }
            currentTileSet = new PJTiles[LayoutMaxX * LayoutMaxY];
            currentTileSet.Initialize();
            for(int i=0;i<LayoutMaxX * LayoutMaxY;i++)
                currentTileSet[i] = new PJTiles();

            Layouts = new int[LayoutMaxX*LayoutMaxY];
            Layouts.Initialize();

            InvalidateOptimizedBitmaps();

            int myOffset = 0;
            // InitLevel also loads the level's pictures and sounds and returns the level index
            // used to read the rows.
            long myLevel = InitLevel();
            for(int y=0;y<LayoutMaxY;y++)
            {
                // Rows repeat when the level has fewer rows than the grid. With 4 rows, grid row 5
                // reads row 1.
                string myLine = tsLevelData.Levels[myLevel].LevelRows[y%tsLevelData.Levels[myLevel].LevelRows.Length];
                // CurrentLevel/MAXROUNDS counts how many times play has gone through all levels.
                // Passes 0 to 3 start each row at column 0, 6, 12 or 18, and later passes pick a
                // random start of 0..17 separately for every row. Example: MAXROUNDS 10 and
                // CurrentLevel 23 give pass 2, so column 12.
                if(this.GameState.CurrentLevel/this.MAXROUNDS > 3)
                    myOffset = JCh.Rnd.Next(18);
                else
                    myOffset = (this.GameState.CurrentLevel/this.MAXROUNDS)*6;
                for(int x=0;x<LayoutMaxX;x++)
                {
                    // Each character is converted with JCh.CInt. The first read uses offset modulo
                    // the line length, and the offset wraps to 0 at the end of the line.
                    Layouts[y*LayoutMaxX + x] = JCh.CInt(myLine.Substring(myOffset%myLine.Length, 1));
                    myOffset++;
                    if(myOffset == myLine.Length)
                        myOffset = 0; 
                }
            }
            return true;
        }

        /// <summary>
        /// X and Y are relative to the occupied rectangle. The state index adds sx1/sy1 the same
        /// way GetTile does, so the saved state and the tile object refer to the same cell.
        /// </summary>
        public bool DeleteTile(int X, int Y, AnimDirections dire)
        {
            this.GameState.SetTileTo((Y + this.sy1) * GameState.LayoutX + X + this.sx1, 0);
            return GetTile(X, Y).Delete(dire);
        }

        /// <summary>
        /// Rebuilds the grid from the saved GameState.Tiles instead of the level rows. With how=3,
        /// SetStoneBoundaries keeps Layouts as it is, measures the rectangle from the created
        /// stones, and runs even when AutoScale is off.
        /// </summary>
        public bool InitializeTileSetFromState()
        {
            InitLevel();
            if(currentTileSet != null)
            {
                ClearAnimations(false);
            }
            currentTileSet = new PJTiles[GameState.LayoutX * GameState.LayoutY];
            currentTileSet.Initialize();
            for(int i=0;i<GameState.LayoutX * GameState.LayoutY;i++)
                currentTileSet[i] = new PJTiles();

            NewAllStones(true);

            //Minimum number of stones to be gone before auto-play kicks in
            this.MinPiece = this.GameState.orgStonesLeft/this.GameDefaults.MinPieceFactor;

            int AllSto = 0;
            SetStoneBoundaries(3, out AllSto);
            return true;
        }

        /// <summary>
        /// Creates a stone for every cell whose GameState.Tiles value is above 0. ClearAnimations
        /// passes false so existing tiles are not reset first.
        /// </summary>
        private void NewAllStones(bool ResetIt)
        {
             for(int y=0;y<GameState.LayoutY;y++)
             {
                for(int x=0;x<GameState.LayoutX;x++)
                {
                    if(ResetIt)
                        currentTileSet[y * GameState.LayoutX + x].Reset();
                    if (GameState.Tiles[y * GameState.LayoutX + x] > 0)
                    {
                        currentTileSet[y * GameState.LayoutX + x].Create(GameState.Tiles[y * GameState.LayoutX + x], x, y, 0);
                    }
                }
            }

        }



        /// <summary>
        /// AllSto is the count of nonzero Layouts cells from SetStoneBoundaries. Layouts and
        /// currentTileSet must already be built by InitLayout.
        /// </summary>
        public bool InitializeTileSet(int AllSto)
        {
            int x = 0;
            // This value is temporary. It is replaced with the number of stones actually placed
            // once dealing ends.
            this.GameState.orgStonesLeft = this.GameState.LayoutX * this.GameState.LayoutY;

            byte[] TileSetStatus;
            TileSetStatus = new byte[144];
            TileSetStatus.Initialize();

            GameState.InitTileState(GameState.LayoutX * GameState.LayoutY);
            this.GameState.StonesLeft = 0;

            // The table is filled in a single pass of the outer loop. Entries 0..135 take values
            // 1..34, four of each, entries 136..139 take 35..38, and entries 140..143 take 39..42.
            byte gz = 0;
            while(gz < 144)
            {
                byte kk = 0;
                for(x=0;gz < 144 && x < 136;x++,gz++)
                {
                    if(x % 4 == 0) kk++;
                    TileSetStatus[gz] = kk;
                }
                for(x=0;gz < 144 && x < 4;x++,gz++)
                {
                    kk++;
                    TileSetStatus[gz] = kk;
                }
                for(x=0;gz < 144 && x < 4;x++,gz++)
                {
                    kk++;
                    TileSetStatus[gz] = kk;
                }
            }

            for(int y=0;y<GameState.LayoutY;y++)
            {
                for(x=0;x < GameState.LayoutX;x++)
                {
                    currentTileSet[y * GameState.LayoutX + x].Reset();

                    // Stops dealing once AllSto stones are placed. Any later nonzero cells stay
                    // empty.
                    if(Layouts[y * GameState.LayoutX + x] != 0 && AllSto - GameState.StonesLeft > 0)
                    {
                        // r is drawn from the entries not yet used. The window starts at
                        // lStartStone*4 and wraps at 144, so a start stone of 2 begins at entry 8.
                        int r = JCh.Rnd.Next(AllSto - GameState.StonesLeft);
                        GameState.StonesLeft++;
                        r = r + (lStartStone * 4); 
                        r = r % 144;
                        currentTileSet[y * GameState.LayoutX + x].Create(TileSetStatus[r], x, y, 0);
                        GameState.SetTileTo(y * GameState.LayoutX + x, TileSetStatus[r]);
                        // The used entry is overwritten with the last entry still in the window,
                        // so it cannot be drawn again. Example: AllSto 144 and lStartStone 0;
                        // after the first draw, slot r gets entry 143.
                        TileSetStatus[r] = TileSetStatus[(AllSto - GameState.StonesLeft + lStartStone * 4) % 144];
                    }
                }
            }
            this.GameState.orgStonesLeft = this.GameState.StonesLeft;

            //Minimum number of stones to be gone before auto-play kicks in
            this.MinPiece = this.GameState.orgStonesLeft/this.GameDefaults.MinPieceFactor;

            //Add more time per level than the rest
            this.GameState.SecondsAllowed += this.GameDefaults.MaxSecs;

            return true;
        }

        public void InvalidateOptimizedBitmaps()
        {
        }

        /// <summary>
        /// how bit 1 clear re-reads the layout and scans Layouts; set, it scans the StoneNr of
        /// currentTileSet. When AutoScale is off and bit 2 is clear, it returns false with AllSto 0
        /// and leaves sx1/sy1 as they were.
        /// </summary>
        public bool SetStoneBoundaries(int how, out int AllSto)
        {
            if((how & 1) == 0)
                InitLayout(GameState.LayoutX, GameState.LayoutY);
            AllSto = 0;
            if(!GameDefaults.AutoScale && ((how & 2) == 0))
                return false;

            int mx2 = -1;
            int my2 = -1;
            // The start values lie beyond every cell, so any occupied cell lowers them. An empty
            // grid falls back to the whole layout below.
            sx1 = this.GameState.LayoutX;
            sy1 = this.GameState.LayoutY;
            for (int y = 0; y < GameState.LayoutY; y++)
            {
                for (int x = 0; x < GameState.LayoutX; x++)
                {
                    if (((how & 1) == 0 && Layouts[y * GameState.LayoutX + x] != 0) ||
                        ((how & 1) != 0 && currentTileSet[y * GameState.LayoutX + x].StoneNr != 0))
                    {
                        if (sx1 > x) sx1 = x;
                        if (mx2 < x) mx2 = x;
                        if (sy1 > y) sy1 = y;
                        if (my2 < y) my2 = y;
                        AllSto++;
                    }
                }
            }
            if (sx1 == GameState.LayoutX) sx1 = 0;
            if (mx2 == -1) mx2 = GameState.LayoutX - 1;
            if (sy1 == GameState.LayoutY) sy1 = 0;
            if (my2 == -1) my2 = GameState.LayoutY - 1;
            // The ends become exclusive. Stones in columns 2..9 give sx1 2, mx2 10 and LevelSizeX
            // 8.
            mx2++;
            my2++;
            int oldLSX = this.LevelSizeX;
            int oldLSY = this.LevelSizeY;
            this.LevelSizeX = mx2 - sx1;
            this.LevelSizeY = my2 - sy1;
            // Returns true only when the rectangle's size changed.
            if( oldLSX != this.LevelSizeX || oldLSY != this.LevelSizeY)
            {
                this.InvalidateOptimizedBitmaps();
                return true;
            }
            return false;
        }

        /// <summary>
        /// Marks every tile dirty and clears its animation data. With NewStones set, it re-creates
        /// stones from GameState.Tiles without resetting the tiles.
        /// </summary>
        public bool ClearAnimations(bool NewStones)
        {
            if(currentTileSet == null) return true;
            foreach(PJTiles a in currentTileSet)
            {
                a.isDirty = true;
                a.AnimData.Clear();
            }
            if(NewStones)
                NewAllStones(false);
            return true;
        }

        /// <summary>
        /// Shifts into grid coordinates, so with sx1 3, column 2 reads grid column 5. Positions at
        /// or past the right or bottom edge return 0.
        /// </summary>
        public int GetTileNr(int x, int y)
        {
            x += sx1;
            y += sy1;

            //Ausserhalb
            if (x >= this.GameState.LayoutX || y >= this.GameState.LayoutY) return 0;

            return currentTileSet[y * GameState.LayoutX + x].StoneNr;
        }

        /// <summary>
        /// Returns null when no grid exists, when the computed index is past the array's end, or
        /// when the slot is empty.
        /// </summary>
        public PJTiles GetTile(int x, int y)
        {
            x += sx1;
            y += sy1;

            //Ausserhalb
            if(currentTileSet == null || currentTileSet.Length <= y * GameState.LayoutX + x || currentTileSet[y * GameState.LayoutX + x]==null) return null;

            return currentTileSet [y * GameState.LayoutX + x];
        }

        /// <summary>
        /// Stores one less than the zero-based round. A random pick gives -1..MAXROUNDS-2, and
        /// StartRound 1 gives -1.
        /// </summary>
        public int GetFirstLevel()
        {
            if (this.GameDefaults.StartRound == 0 || (this.GameDefaults.RandomLevel && this.GameState.CurrentMode == GameModis.PL_SOLIT))
            {
                this.GameState.CurrentLevel = JCh.Rnd.Next(this.MAXROUNDS) - 1;
            }
            else
                this.GameState.CurrentLevel = this.GameDefaults.StartRound - 2;

            return this.GameState.CurrentLevel;
        }

        /// <summary>
        /// The level index is CurrentLevel modulo MAXROUNDS. Pictures are tried in order: the
        /// user's own pictures when enabled, then the tile set picture by ID (the level's, or the
        /// tile set's when the level's is 0), then an embedded resource. Returns that index, or 0
        /// when the check fails.
        /// </summary>
        public long InitLevel()
        {
            if(tsLevelData.Levels.Length >= this.GameState.CurrentLevel % this.MAXROUNDS)
            {
                long currentLevel;

                currentLevel = this.GameState.CurrentLevel % this.MAXROUNDS;

                this.InvalidateOptimizedBitmaps();

                lStartStone = this.tsLevelData.Levels[currentLevel].StartStone;
                if (lStartStone == 0)
                    lStartStone = JCh.Rnd.Next(42);

                this.isBackgroundTiled = this.tsLevelData.Levels[currentLevel].IsBackTiled;
                this.BackPic = this.tsLevelData.Levels[currentLevel].PicIDs[(int)ImageIDs.BACKPIC];
                if(BackPic == 0)
                    BackPic = this.tsLevelData.PicIDs[(int)ImageIDs.BACKPIC];
                bool loaded = false;
                if(GameDefaults.MyPicBackground)
                    loaded = LoadRandomImageFromFile(ImageIDs.BACKPIC);
                if(!loaded && BackPic > 0)
                    loaded = this.GetImage(this.BackPic, ImageIDs.BACKPIC);
                if(!loaded)
                    this.GetImageFromResource(ImageIDs.BACKPIC, "IntroScreen.jpg");

                this.TilePic = this.tsLevelData.Levels[currentLevel].PicIDs[(int)ImageIDs.TILEPIC];
                if(TilePic == 0)
                    TilePic = this.tsLevelData.PicIDs[(int)ImageIDs.TILEPIC];
                loaded = false;
                if(GameDefaults.MyPicTiles == true)
                {
                    // For tiles, files whose names contain MYTILES are tried before any picture.
                    if((loaded = LoadMyTiles(ImageIDs.TILEPIC)) == false)
                        loaded = LoadRandomImageFromFile(ImageIDs.TILEPIC);
                }
                if(!loaded && TilePic > 0)
                    loaded = this.GetImage(this.TilePic, ImageIDs.TILEPIC);
                if(!loaded)
                    this.GetImageFromResource(ImageIDs.TILEPIC, "Mahjongg.jpg");

                // Reads the tile picture that the steps above placed in its slot.
                this.STOX = TileSetImages[(int)ImageIDs.TILEPIC].Width/7;
                this.STOY = TileSetImages[(int)ImageIDs.TILEPIC].Height/6;

                this.InitSounds(this.tsLevelData);

                return currentLevel;
            }
            return 0;
        }

        /// <summary>
        /// Searches the Personal folder and its subfolders for pictures whose names contain
        /// MYTILES, then loads one chosen at random into slot id.
        /// </summary>
        public bool LoadMyTiles(ImageIDs id)
        {
            string MyDocuments = @"\My Documents";
            MyDocuments = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            if(MyDocuments.Length == 0)
                MyDocuments = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            if(MyDocuments.Length == 0)
                return false;
            ArrayList myPicPathes = new ArrayList();
            FillList(MyDocuments, myPicPathes, id, "MYTILES");
            int x = myPicPathes.Count;
            if(x > 0)
            {
                string s = (string)myPicPathes[JCh.Rnd.Next(x)];
                using(FileStream picture = File.OpenRead(s))
                    SetImageFromStream(id, picture);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Same as LoadMyTiles but without the name filter, so any picture in the Personal folder
        /// can be chosen.
        /// </summary>
        public bool LoadRandomImageFromFile(ImageIDs id)
        {
            string MyDocuments = @"\My Documents";
            MyDocuments = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            if(MyDocuments.Length == 0)
                MyDocuments = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            if(MyDocuments.Length == 0)
                return false;
            ArrayList myPicPathes = new ArrayList();
            FillList(MyDocuments, myPicPathes, id, "");
            int x = myPicPathes.Count;
            if(x > 0)
            {
                string s = (string)myPicPathes[JCh.Rnd.Next(x)];
                using(FileStream picture = File.OpenRead(s))
                    SetImageFromStream(id, picture);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Collects .JPG, .GIF, .BMP and .PNG paths, optionally only names containing NameMatch,
        /// ignoring case. A name containing the ImageIDs name, such as BACKPIC, empties the list,
        /// keeps only that file and returns false, which stops every level of the recursion.
        /// </summary>
        private bool FillList(string MainPath, ArrayList myList, ImageIDs id, string NameMatch)
        {
            bool goon = true;
            try
            {
                DirectoryInfo di = new DirectoryInfo(MainPath);
                foreach(FileSystemInfo s in di.GetFileSystemInfos())
                {
                    if((s.Attributes & FileAttributes.Directory) != 0)
                    {
                        goon = FillList(MainPath + "\\" + s.Name, myList, id, NameMatch);
                        if(goon == false)
                            break;
                    }
                    string myExt = s.Extension.ToUpper();
                    bool myGoOn = false;
                    if(myExt == ".JPG" || myExt == ".GIF" ||
                        myExt == ".BMP" || myExt == ".PNG")
                    {
                        myGoOn = true;
                        if(NameMatch.Length > 0)
                        {
                            if(s.Name.ToUpper().IndexOf(NameMatch.ToUpper()) >= 0)
                                myGoOn = true;
                            else
                                myGoOn = false;
                        }
                        if(myGoOn == true)
                        {
                            if(s.Name.ToUpper().IndexOf(id.ToString().ToUpper()) >= 0)
                            {
                                myList.Clear();
                                myList.Add(MainPath + "\\" + s.Name);
                                goon = false;
                                break;
                            }
                            myList.Add(MainPath + "\\" + s.Name);
                        }
                    }
                }
            }
            catch
            {
            }
            return goon;
        }

        /// <summary>
        /// Any exception while reading or decoding the embedded picture ends in false.
        /// </summary>
        public bool GetImageFromResource(ImageIDs id, string ResName)
        {
            try
            {
                System.Reflection.Assembly myAssembly = this.GetType().Assembly;
                Stream bmpStream = myAssembly.GetManifestResourceStream("WelvaLio.Pictures." + ResName);
                SetImageFromStream(id, bmpStream);
                bmpStream.Close();
                return true;
            }
            catch(Exception exception)
            {
                string s = exception.Message;
            }
            return false;
        }

        /// <summary>
        /// Puts a copy of the picture into slot id (a bitmap needs its stream open while it lives)
        /// and frees the picture it replaces.
        /// </summary>
        private void SetImageFromStream(ImageIDs id, Stream picture)
        {
            // The new picture is stored before the old one is disposed, so the slot never holds a
            // disposed bitmap.
            Bitmap oldImage = TileSetImages[(int)id];
            using(Bitmap fromStream = new Bitmap(picture))
                TileSetImages[(int)id] = new Bitmap(fromStream);
            if(oldImage != null) oldImage.Dispose();
        }

        public Bitmap GetImageData(ImageIDs imgID)
        {
            return TileSetImages[(int)imgID];
        }

        /// <summary>
        /// The old picture is disposed first, so the slot is null when no entry with BMPID exists,
        /// TBMs is null, or decoding fails.
        /// </summary>
        public bool GetImage(long BMPID, ImageIDs id)
        {
            bool rc = true;

            if(this.TileSetImages[(int)id] != null)
            {
                this.TileSetImages[(int)id].Dispose();
                this.TileSetImages[(int)id] = null;
            }
            try
            {
                // The stream is not closed, because the bitmap built from it keeps reading from
                // it.
                Stream bmpStream = new MemoryStream();
                for(int i=0;tsLevelData.TBMs!=null && i<tsLevelData.TBMs.Length;i++)
                {
                    if(tsLevelData.TBMs[i].ID == BMPID)
                    {
                        // Writes only the first size bytes of rawdata, then rewinds so decoding
                        // starts at the beginning.
                        bmpStream.Write(tsLevelData.TBMs[i].rawdata, 0, tsLevelData.TBMs[i].size);
                        bmpStream.Position = 0;
                        this.TileSetImages[(int)id] = new Bitmap( bmpStream );
                        return true;
                    }
                }
                rc = false;
            }
            catch(Exception)
            {
                rc = false;
            }
            return rc;
        }

        /// <summary>
        /// For each sound slot, the level's sound is used while the game runs, otherwise or when it
        /// is 0 the tile set's sound. A missing sound falls back to the embedded WAV named after
        /// the SoundIDs value; if that resource is also absent, the slot keeps its previous
        /// contents.
        /// </summary>
        private bool InitSounds(TileSet LevelData)
        {
            System.Reflection.Assembly myAssembly;

            for(int j=0;j<TileSetSounds.Length;j++)
            {
                long SoundToUse = 0;
                if(this.GameState.TITSHOW == GameStatusFlags.GAMERUNS)
                    SoundToUse = LevelData.Levels[this.GameState.CurrentLevel%LevelData.Levels.Length].SndIDs[j];
                if(SoundToUse == 0)
                    SoundToUse = LevelData.SndIDs[j];
                bool found = false;
                if(LevelData.Sounds != null && (SoundToUse > 0))
                {
                    for(int i=0;i<LevelData.Sounds.Length;i++)
                    {
                        if(LevelData.Sounds[i].ID == SoundToUse)
                        {
                            this.TileSetSounds[j] = new TileSetSounds();
                            this.TileSetSounds[j].Name = LevelData.Sounds[i].Name;
                            this.TileSetSounds[j].size = LevelData.Sounds[i].size;
                            // The array reference is assigned, so the slot shares its bytes with
                            // the tile set.
                            this.TileSetSounds[j].rawdata = LevelData.Sounds[i].rawdata;
                            found = true;
                            break;
                        }
                    }
                }
                if(found == false)
                {
                    myAssembly = this.GetType().Assembly;
                    Stream wsmStream = myAssembly.GetManifestResourceStream("WelvaLio.Sounds." + (SoundIDs)j + ".WAV");
                    if(wsmStream != null)
                    {
                        this.TileSetSounds[j] = new TileSetSounds();
                        this.TileSetSounds[j].Name = ((SoundIDs)j).ToString();
                        this.TileSetSounds[j].size = (int)wsmStream.Length;
                        this.TileSetSounds[j].rawdata = new byte[wsmStream.Length];
                        wsmStream.Read(this.TileSetSounds[j].rawdata, 0, this.TileSetSounds[j].rawdata.Length);
                        wsmStream.Close();
                    }
                }
            }
            return true;
        }
    }
}
