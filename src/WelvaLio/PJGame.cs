/*
 * Runs one tile-matching game on top of a render engine, the level data and a multiplayer channel
 * that the constructor builds and wires together. StartGame sets up the players and calls
 * NextRound, which lays out a board and leaves it waiting to start. Input moves a shared cursor
 * (gKeyX, gKeyY) through KeyLeft/Right/Up/Down and OnHover, and ShowBigStone records the pointed
 * tile, which OnLeftMouseButton then requires before it accepts a click. Two accepted clicks are
 * checked by BamCheck for a matching kind and by CheckLogic/CheckEdge for a free path, and
 * StoneValid removes the pair and decides whether the round is over. OnTimer counts down time and
 * revives stones, and in challenge mode the host publishes state as telegrams that OnMPEvents
 * applies on every peer.
 */
using System;
using System.Data;
using System.Web;
using System.IO;
using System.Windows.Forms;
using System.Drawing;
using Microsoft.WindowsCE.Forms;
using IxroRia;
using WebGameFrame = IxroRia.WebGameFrame;

namespace WelvaLio
{
	/* === CLASS PJGame ====================================================== */
	public class PJGame
	{
		#region private properties

		/// <summary>
		/// Draws the board, plays sounds and turns screen pixels into tile indices for the input
		/// handlers below.
		/// </summary>
		public PJRenderEngine RenderEngine;
		public PJLevelData LevelData;
		/// <summary>
		/// Created in the constructor; the challenge-mode paths in this class use it without a null
		/// check.
		/// </summary>
		public JCMultiPlayer MPData;

		protected int PauseRef;
		/// <summary>
		/// Set to true only when a tournament hint ends the game in ShowNextMove, and cleared again
		/// by StartGame.
		/// </summary>
		protected bool HintWasLast;
		/// <summary>
		/// In OnLeftMouseButton, XX1/YY1 always take the latest click and XX2/YY2 keep the tile
		/// picked by the first click of a pair; StoneValid deletes both cells. NoPair and the Flash
		/// telegram also overwrite XX1/YY1.
		/// </summary>
		protected int XX1; // first selected voordergrund  x-index
		protected int YY1; // first selected voordergrund  Y index
		protected int XX2; // second selected voordergrund x index
		protected int YY2; // second selected voordergrund Y index
		/// <summary>
		/// Written by ShowBigStone; OnLeftMouseButton rejects any click whose tile is not this same
		/// cell, so ShowBigStone must run for a position before a click there can count.
		/// </summary>
		protected int bigStoneX; // x-index of tile the mouse points at
		protected int bigStoneY; // Y-index of tile the mouse points at
		/// <summary>
		/// Exit direction of the last pair found by NoPair or ComputerBrain.
		/// </summary>
		protected AnimDirections dire;
		/// <summary>
		/// Keyboard/hover cursor in tile indices; MarkStone always works on the tile at this
		/// position.
		/// </summary>
		protected int gKeyX;
		protected int gKeyY;
		/// <summary>
		/// 0 means no first tile is waiting; otherwise it holds the value returned by Select() on
		/// the first click. StoneValid and CleanPlayField put it back to 0.
		/// </summary>
		protected int butstate;
		/// <summary>
		/// Counts OnTimer ticks and is shared by the running and idle branches there, so the
		/// 60-tick, MaxSecs-tick, 5-tick and 30-tick schedules all key off the same counter.
		/// </summary>
		protected int PresenceCnt = 0;

		#endregion
		#region public methods

		/* === Constructor === */
		public PJGame(Control owner,DeviceTypes devType,int topMargin, int bottomMargin, int leftMargin, int rightMargin, string AppPath, string UserPath, int DPIFactor)
		{
			// LevelData has to exist before InitEngine, because the engine is handed that object.
			this.RenderEngine = new PJRenderEngine();
			this.LevelData = new PJLevelData(devType,AppPath,UserPath);
			this.RenderEngine.InitEngine(owner,AppPath,LevelData,topMargin,bottomMargin,leftMargin,rightMargin,DPIFactor);

			// The change callback is OnMPEvents, the same method UpdateObjects polls each frame in
			// challenge mode.
			this.MPData = new JCMultiPlayer(new delegateOnMPChange(OnMPEvents),Const.GUID_GAME);
		} // public PJGame

		/* === 2D & Sound === */
		public void UpdateObjects(double elapsedTime)
		{
			// While paused nothing advances: no telegrams are read, no sync is asked for and no
			// animation runs.
			if (LevelData.GameState.TITSHOW == GameStatusFlags.GAMEPAUSED) return;

			if (LevelData.GameState.CurrentMode == GameModis.PL_CHALL)
			{
				// Drains incoming telegrams once per frame, on top of any calls that come through
				// the delegate.
				OnMPEvents();
				// A guest that is playing asks the host for a full sync whenever a frame took
				// longer than 10 units of elapsedTime; the host answers in OnMPEvents with
				// SendSyncTelegram aimed at the asker.
				if (LevelData.GameState.TITSHOW == GameStatusFlags.GAMERUNS && !this.MPData.isHost && elapsedTime > 10)
				{
					MPTelegram Tele = new MPTelegram(this.MPData.VisitorID);
					Tele.TelegramType = TelegramTypes.SyncMe;
					this.MPData.Add2OutQues(Tele);
				}
			}

			// playfield animation:
			RenderEngine.OnFrameUpdate(elapsedTime);
			// The engine's frame update runs before its animation step on every call.
			RenderEngine.Animate(elapsedTime);
		} // public void UpdateObjects (double elapsedTime)

		/// <summary>
		/// Builds a new array of DesiredSize slots and copies the first DesiredSize-1 entries,
		/// leaving the last slot null for the caller to fill. For example, with 3 players and
		/// DesiredSize 4, slots 0 to 2 are copied and slot 3 is empty. Array.Copy throws if the
		/// source holds fewer than DesiredSize-1 entries.
		/// </summary>
		private static PJPlayer[] Redim(PJPlayer[] OriginalArray, int DesiredSize)
		{
			PJPlayer[] NewArray = new PJPlayer[DesiredSize];
			Array.Copy(OriginalArray, 0, NewArray, 0, DesiredSize-1);
			return NewArray;
		}

		/// <summary>
		/// Scans only the first mPlayers entries for the given ID and returns its index, or -1 when
		/// no player has it. OnMPEvents passes that -1 on as Originator, and OnLeftMouseButton
		/// refuses negative originators.
		/// </summary>
		private int GetIndexFromOID(byte oID)
		{
			int i=-1;
			for (int j=0;j<LevelData.GameState.mPlayers;j++)
			{
				if (LevelData.GameState.Player[j].ID == oID)
				{
					i = j;
					break;
				}
			}
			return i;
		}

		/* === Make it fresh and start from the beginning an empty one! === */
		public void CleanPlayField()
		{
			// Resetting butstate makes the next accepted click a first selection, so a half-made
			// pair from the last board is dropped.
			this.butstate = 0; // actually it indicates -the one matched before you clicked - || -2 => Please, let me finish first!
			// The cursor goes back to cell (0,0) even if that cell is empty; the key handlers skip
			// empty cells on the next move.
			RenderEngine.StartEngine();
			this.gKeyX = 0;
			this.gKeyY = 0;
		} // public void CleanPlayField()

		/* === Start a new game === */
		public int StartGame()
		{
			// Per-game values are reset before LevelData.Start so that a restart from a dialog
			// begins clean.
			PauseRef = 0;
			HintWasLast = false;
			LevelData.Start();

			// The layout uses the largest size from the defaults, stored as bytes in the game
			// state.
			LevelData.GameState.LayoutX = (byte) LevelData.GameDefaults.LayoutMaxX;
			LevelData.GameState.LayoutY = (byte) LevelData.GameDefaults.LayoutMaxY;

			//--- Initialize players
			if (LevelData.GameState.CurrentMode == GameModis.PL_CHALL)
			{
				// Modal lobby dialog; OK or Yes continues, any other result returns 0 to the
				// caller.
				PJMPDialog dlg = new PJMPDialog(LevelData.GameState.CurrentPlayer().ScoreRecord.PlayerName,MPData);
				DialogResult result = dlg.ShowDialog();
				if ((result == DialogResult.OK)||(result == DialogResult.Yes))
				{
					if (this.MPData.isHost)
					{
						string pName = LevelData.GameState.CurrentPlayer().ScoreRecord.PlayerName;
						// One slot for the host plus one per visitor in the lobby; the host always
						// becomes player 0 with ID 0.
						LevelData.GameState.mPlayers = MPData.Visitors.Count + 1;// Live!

						LevelData.GameState.Player = new PJPlayer[LevelData.GameState.mPlayers];
						LevelData.GameState.Player.Initialize();

						LevelData.GameState.Player[0] = new PJPlayer();
						LevelData.GameState.Player[0].ScoreRecord.SessionGUID = "";
						LevelData.GameState.Player[0].ScoreRecord.PlayerName = pName;
						// The third argument is built as "skill (XxY)": with skill 2 and a 12 by 8
						// layout it becomes "2 (12x8)". The same Init call is repeated for
						// visitors, for single play and for joiners.
						LevelData.GameState.Player[0].Init(4, 
															JCh.CStr(LevelData.GameState.CurrentMode), 
															String.Format("{0} ({1}x{2})", JCh.CStr(LevelData.GameDefaults.SkillLevel), LevelData.GameState.LayoutX, LevelData.GameState.LayoutY),
															JCHelpers.GetMyVersion(), 
															"0");
						LevelData.GameState.Player[0].ID = 0;
						LevelData.GameState.Player[0].isAlive = true;

						// Visitors fill slots 1 and up in the order the Visitors keys enumerate,
						// and each keeps its lobby ID, which GetIndexFromOID later maps back to a
						// slot.
						int j = 1;
						foreach (byte oID in MPData.Visitors.Keys)
						{
							LevelData.GameState.Player[j] = new PJPlayer();
							LevelData.GameState.Player[j].ScoreRecord.SessionGUID = "";
							LevelData.GameState.Player[j].Init(4, 
																JCh.CStr(LevelData.GameState.CurrentMode), 
																String.Format("{0} ({1}x{2})", JCh.CStr(LevelData.GameDefaults.SkillLevel), LevelData.GameState.LayoutX, LevelData.GameState.LayoutY),
																JCHelpers.GetMyVersion(), 
																"0");
							MPPlayers mPlayer = (MPPlayers)MPData.Visitors[oID];
							LevelData.GameState.Player[j].ID = oID;
							LevelData.GameState.Player[j].ScoreRecord.PlayerName = mPlayer.VisitorName;
							LevelData.GameState.Player[j].isAlive = true;
							j++;
						} // i
						// The web session is updated with the players still alive right after the
						// list is built.
						MPData.isRunning = true;
						MPData.Lobby.MPUpdateWebSession(LevelData.GameState.GetAlives(), true);
					} // if (MPData.isHost)
					else
					{
						// A guest does not build players or a board; it returns 2 and waits in
						// GAMEWAITING until the host's LevelLayout telegram arrives in OnMPEvents.
						// Until then it answers every other telegram with Waiting, and a running
						// host replies with StartGame and the tiles.
						LevelData.GameState.TITSHOW = GameStatusFlags.GAMEWAITING;
						return 2;
					}
				} // if (DialogResult.OK)
				else
				{
					return 0; // User cancelled
				}
			} //MP
			else // Standard SP
			{
				// Single-player and tournament reuse the existing Player array of mPlayers slots,
				// creating only the null entries, and sign each player in to the scoreboard as
				// playing.
				for (int i=0;i<LevelData.GameState.mPlayers;i++)
				{
					if (LevelData.GameState.Player[i] == null) LevelData.GameState.Player[i] = new PJPlayer();
					LevelData.GameState.Player[i].ScoreRecord.SessionGUID = "";
					LevelData.GameState.Player[i].Init(4,
														JCh.CStr(LevelData.GameState.CurrentMode), 
														String.Format("{0} ({1}x{2})", JCh.CStr(LevelData.GameDefaults.SkillLevel), LevelData.GameState.LayoutX, LevelData.GameState.LayoutY),
														JCHelpers.GetMyVersion(),
														"0");
					LevelData.GameState.ScoreBoard.SignIn(LevelData.GameState.Player[i].ScoreRecord,WebGameFrame.WGFPresenceStates.Playing,true);
				}
			}

			// OnTimer takes 1 off SecondsAllowed per tick in tournament and challenge mode; with
			// MaxSecs 30 the game gets 300 ticks.
			LevelData.GameState.SecondsAllowed = LevelData.GameDefaults.MaxSecs * 10; // was + ..10; its a 5/6 sec timer, where 10 = 60secs

			// NextRound raises CurrentLevel and lays out the board, and StartGame then returns 1.
			NextRound();

			return 1;
		} // public void StartGame()

		/// <summary>
		/// GAMEENDING stops the running branch of OnTimer and every input handler that checks for
		/// GAMERUNS. Outside solitaire only the current player is set back online and has a score
		/// posted, and challenge mode also shuts the multiplayer channel down.
		/// </summary>
		public void EndGame()
		{
			LevelData.GameState.TITSHOW = GameStatusFlags.GAMEENDING;
			RenderEngine.PlaySound(SoundIDs.ENDROUND, 0, 0, 0);
			RenderEngine.ResetEngine();
			if (LevelData.GameState.CurrentMode != GameModis.PL_SOLIT)
			{//MP & TOurnament
				LevelData.GameState.ScoreBoard.UpdatePresence(LevelData.GameState.CurrentPlayer().ScoreRecord,WebGameFrame.WGFPresenceStates.Online,true);
				LevelData.GameState.ScoreBoard.PostScore(LevelData.GameState.CurrentPlayer().ScoreRecord,true);
				if (LevelData.GameState.CurrentMode == GameModis.PL_CHALL)
				{//MP - don't forget to log off!
					MPData.ShutDown();
				}
			}
		} // public void EndGame()

		/* === Check if there is a combi left === */
		public int
			NoPair(int wie, int wPlayer)
		{
			// Returns 0 as soon as one pair is both the same kind and free to leave the board, and
			// 1 otherwise. CheckLogic is called with wie 0, so the search itself changes no score.
			// With wie above 0 the found pair is flashed, sent to peers in challenge mode, and
			// wPlayer pays a hint cost of DefPoints*10.
			int X = LevelData.LevelSizeX;
			int Y = LevelData.LevelSizeY;
			// rc starts at 1, so an empty board or a board without a reachable pair returns 1.
			int my_x=0, my_y=0, his_x=0, his_y=0, rc = 1;
			AnimDirections Dirs = 0;
			// get tile count for pass 1
			for (int p1=0;p1<(X*Y);p1++)
			{
				// The linear index maps to a cell as x = p1 % X and y = p1 / X; with X = 10, p1 =
				// 23 is cell (3,2). p2 starts at p1+1, so each unordered pair is tried only once.
				my_x = p1 % X;
				my_y = p1 / X;
				if (LevelData.GetTileNr(my_x,my_y) != 0)
				{
					for (int p2=p1+1;p2<(X*Y);p2++)
					{
						his_x = p2 % X;
						his_y = p2 / X;
						// BamCheck only passes when the second cell is a different cell of a
						// matching kind, so empty partner cells drop out here.
						if (BamCheck(my_x,my_y,his_x,his_y,1) == 1)
						{
							rc = CheckLogic(my_x,my_y,his_x,his_y,ref Dirs,0,wPlayer);
							if (rc == 0)
							{
								if (wie>0)
								{ // Blink the pair:
									XX1 = my_x;
									XX2 = his_x;
									YY1 = my_y;
									YY2 = his_y;
									dire = Dirs;
									LevelData.GetTile(XX1,YY1).Flash();
									LevelData.GetTile(XX2,YY2).Flash();
									// Send ==> handle triggers!
									if (LevelData.GameState.CurrentMode == GameModis.PL_CHALL)
									{
										MPTelegram MPLocalToHostTele = new MPTelegram(this.MPData.VisitorID);
										MPLocalToHostTele.TelegramType = TelegramTypes.Move;
										MPLocalToHostTele.Body = new MPMoveInfo();
										((MPMoveInfo)(MPLocalToHostTele.Body)).MoveType = (byte)MoveTypes.Flash;
										((MPMoveInfo)(MPLocalToHostTele.Body)).PosX = (byte)XX1;
										((MPMoveInfo)(MPLocalToHostTele.Body)).PosY = (byte)YY1;
										this.MPData.Add2OutQues(MPLocalToHostTele);

										MPLocalToHostTele = new MPTelegram(this.MPData.VisitorID);
										MPLocalToHostTele.TelegramType = TelegramTypes.Move;
										MPLocalToHostTele.Body = new MPMoveInfo();
										((MPMoveInfo)(MPLocalToHostTele.Body)).MoveType = (byte)MoveTypes.Flash;
										((MPMoveInfo)(MPLocalToHostTele.Body)).PosX = (byte)XX2;
										((MPMoveInfo)(MPLocalToHostTele.Body)).PosY = (byte)YY2;
										this.MPData.Add2OutQues(MPLocalToHostTele);
									}
									
									RenderEngine.PlaySound(SoundIDs.HELP,XX1,YY1,0);
									// admit writeoff if neccesary:
									if (LevelData.GameState.Player[wPlayer].ScoreRecord.Score > (LevelData.GameDefaults.DefPoints * 10))
									{
										LevelData.GameState.Player[wPlayer].ScoreRecord.Score -= (LevelData.GameDefaults.DefPoints * 10);// 50
									}
									else LevelData.GameState.Player[wPlayer].ScoreRecord.Score = 0;
									break;
								} // if (wie>0)
								else break;
							}
						}
					}
					// The inner break only leaves the p2 loop; this check stops the outer scan as
					// well once a pair was found.
					if (rc == 0) break;
				}
			}

			return rc;
		} // public int NoPair()

		/* === computer calculates a stone combination - used for CP_BRAIN players === */
		protected int ComputerBrain()
		{
			/* CheckLogic adds the gain to the score as a side effect,
			 * so the score is reset before each try and only the best gain is applied.
			*/

			int cx = LevelData.LevelSizeX;
			// Picks a pair for a computer player and stores it in XX1/YY1, XX2/YY2 and dire,
			// returning 0 on success and 1 otherwise. Any SkillLevel other than 0, 1 or 2 skips
			// the search and returns 1.
			int cy = LevelData.LevelSizeY;
			int p1,my_x,p2,my_y,his_x,his_y,rc;

			// Initialize return variables:
			int lx1 = 0;
			int lx2 = 0;
			int ly1 = 0;
			int ly2 = 0;
			long startScore;
			long bestGain;
			long gain;
			AnimDirections Dirs = 0;
			AnimDirections TDirs = 0;

			// Skill 0 and 1 take the first reachable pair in scan order; CheckLogic is called with
			// wie 1, so that pair's gain is added to player 0 at once.
			rc = 1;// assume failure until a valid solution found in the actual playfield
			switch (LevelData.GameDefaults.SkillLevel)
			{
				case 0:
				case 1: // search first match-able
					for (p1=0;p1<(cx*cy);p1++)
					{
						my_x=p1 % cx;
						my_y=p1 / cx;
						if (LevelData.GetTileNr(my_x,my_y)!=0)
						{
							for (p2=p1+1;p2<(cx*cy);p2++)
							{
								his_x = p2 % cx;
								ly1 = p2 / cx;
								if (BamCheck(my_x,my_y,his_x,ly1,1) == 1)
								{
									rc = CheckLogic(my_x,my_y,his_x,ly1,ref Dirs,1,0);
									if (rc == 0)
									{
										XX1 = my_x;
										XX2 = his_x;
										YY1 = my_y;
										YY2 = ly1;
										dire = Dirs;
										break;
									}
								}
							}
						}
						if(rc == 0) break;
					}
					break;
				case 2:
					// Skill 2 tries every reachable pair, puts the score back to startScore before
					// each try and keeps the pair with the largest gain.
					startScore = LevelData.GameState.CurrentPlayer().ScoreRecord.Score;
					bestGain = 0L;

					// search bester

					for (p1=0;p1<(cx*cy);p1++)
					{
						my_x=p1 % cx;
						my_y=p1 / cx;
						if (LevelData.GetTileNr(my_x,my_y)!=0)
						{
							for (p2=p1+1;p2<(cx*cy);p2++)
							{
								his_x = p2 % cx;
								his_y = p2 / cx;
								if (BamCheck(my_x,my_y,his_x,his_y,1)==1)
								{
									LevelData.GameState.CurrentPlayer().ScoreRecord.Score = startScore;
									rc = CheckLogic(my_x,my_y,his_x,his_y,ref Dirs,1,0);
									if (rc == 0)
									{
										gain = LevelData.GameState.CurrentPlayer().ScoreRecord.Score - startScore;
										// Only a gain above zero counts. A matching pair in the
										// same row that leaves left or right gains (0)*DefPoints,
										// so if every reachable pair gains 0 the method returns 1
										// even though a move exists.
										if (gain > bestGain)
										{
											bestGain = gain;
											lx1 = my_x;
											lx2 = his_x;
											ly1 = my_y;
											ly2 = his_y;
											TDirs = Dirs;
										}
									}
								}
							} // for [p2]
						} // if tile there
					} // for [p1]
					// The score is restored after the search, and only the best gain is added
					// back.
					LevelData.GameState.CurrentPlayer().ScoreRecord.Score = startScore;

					if (bestGain > 0) // when treasure found;
					{
						LevelData.GameState.CurrentPlayer().ScoreRecord.Score += bestGain;
						XX1 = lx1;
						XX2 = lx2;
						YY1 = ly1;
						YY2 = ly2;
						dire = TDirs;
						rc = 0;
					}
					else rc = 1;
					break;
			} // switch LevelData.GameDefaults.SkillLevel

			return rc;
		} // protected int ComputerBrain()

		/* === Check for NoCombi === */
		public int
			NoCombi()
		{
			// Returns 0 as soon as any two cells hold matching kinds according to BamCheck,
			// whether or not a path exists, and 1 when none do, which includes an empty board.
			// StoneValid uses a 1 here to mean that no pairs are left on the board at all.
			int x = LevelData.LevelSizeX;
			int y = LevelData.LevelSizeY;
			int my_x=0, my_y=0, his_x=0, his_y=0, rc = 1;
			for (int p1=0;p1<(x*y);p1++)
			{
				my_x = p1 % x;
				my_y = p1 / x;
				if (LevelData.GetTileNr(my_x,my_y)!=0)
				{
					for (int p2=p1+1;p2<(x*y);p2++)
					{
						his_x = p2 % x;
						his_y = p2 / x;
						if (BamCheck(my_x,my_y,his_x,his_y,1)==1)
						{
							rc=0;
							break;
						}
					}
				}
				if (rc == 0) break;
			}
			return rc;
		} // public int NoCombi()

		#endregion
		#region protected methods

		/// <summary>
		/// Tests whether tiles (x1,y1) and (x2,y2) can leave the board together, trying LEFT,
		/// RIGHT, UP and DOWN in that order and then CheckEdge. Returns 0 with dire set to the way
		/// that worked, or a non-zero value if none did, and then dire is left at DOWN. With wie 1
		/// the player's score is raised by the gain of the way that worked.
		/// </summary>
		protected int
			CheckLogic(int x1, int y1, int x2, int y2, ref AnimDirections dire, int wie, int WhatPlayer)
		{
			int x, ret;
			int X = LevelData.LevelSizeX;
			int Y = LevelData.LevelSizeY;

			ret = 0;
			dire = AnimDirections.LEFT;

			// LEFT: every cell left of tile 1 in its row must be empty or be tile 2 itself
			// (BamCheck with wie 0 only compares coordinates), and the same holds left of tile 2
			// in its row.
			x=0;
			for (;x<x1;x++)
			{
				if ((LevelData.GetTileNr(x,y1)!=0)&&(BamCheck(x,y1,x2,y2,0)!=1))
				{
					ret=1;
					break;
				}
			}
			if (ret==0)
			{
				x=0;
				for (;x<x2;x++)
				{
					if ((LevelData.GetTileNr(x,y2)!=0)&&(BamCheck(x,y2,x1,y1,0)!=1))
					{
						ret=1;
						break;
					}
				}
			}
			// Wingeld :
			if ((ret==0)&&(wie==1))
			{
				// Side exits pay for the row distance. Tiles at (3,1) and (5,4) leaving left with
				// DefPoints 5 add |1-4|*5 = 15.
				if (y1>y2) LevelData.GameState.Player[WhatPlayer].ScoreRecord.Score += ((y1-y2) * LevelData.GameDefaults.DefPoints);
				else LevelData.GameState.Player[WhatPlayer].ScoreRecord.Score += ((y2-y1) * LevelData.GameDefaults.DefPoints);
			}

			// RIGHT is only tried when LEFT failed and scans from the column after each tile up to
			// the right edge.
			if (ret!=0)
			{
				ret=0;
				dire = AnimDirections.RIGHT;

				x=x1+1;
				for (;x<X;x++)
				{
					if ((LevelData.GetTileNr(x,y1)!=0)&&
						(BamCheck(x,y1,x2,y2,0)!=1))
					{
						ret=1;
						break;
					}
				}
				if (ret==0)
				{
					x=x2+1;
					for (;x<X;x++)
					{
						if ((LevelData.GetTileNr(x,y2)!=0)&&
							(BamCheck(x,y2,x1,y1,0)!=1))
						{
							ret=1;
							break;
						}
					}
				}
				if ((ret==0)&&(wie==1))
				{
					if (y1>y2) LevelData.GameState.Player[WhatPlayer].ScoreRecord.Score += ((y1-y2) * LevelData.GameDefaults.DefPoints);
					else LevelData.GameState.Player[WhatPlayer].ScoreRecord.Score += ((y2-y1) * LevelData.GameDefaults.DefPoints);
				}
			}

			// UP reuses x as a row index and scans the cells above each tile in its own column;
			// vertical exits pay |x1-x2|*DefPoints.
			if (ret!=0)
			{
				ret=0;
				dire = AnimDirections.UP;

				x=0;
				for (;x<y1;x++)
				{
					if ((LevelData.GetTileNr(x1,x)!=0)&&
						(BamCheck(x1,x,x2,y2,0)!=1))
					{
						ret=1;
						break;
					}
				}
				if (ret==0)
				{
					x=0;
					for (;x<y2;x++)
					{
						if ((LevelData.GetTileNr(x2,x)!=0)&&
							(BamCheck(x2,x,x1,y1,0)!=1))
						{
							ret=1;
							break;
						}
					}
				}
				if ((ret==0)&&(wie==1))
				{
					if (x1>x2) LevelData.GameState.Player[WhatPlayer].ScoreRecord.Score += ((x1-x2) * LevelData.GameDefaults.DefPoints);
					else LevelData.GameState.Player[WhatPlayer].ScoreRecord.Score += ((x2-x1) * LevelData.GameDefaults.DefPoints);
				}
			}

			// DOWN scans from the row below each tile to the bottom row Y-1.
			if (ret!=0)
			{
				ret=0;
				dire = AnimDirections.DOWN;

				x=y1+1;
				for (;x<Y;x++)
				{
					if ((LevelData.GetTileNr(x1,x)!=0)&&
						(BamCheck(x1,x,x2,y2,0)!=1))
					{
						ret=1;
						break;
					}
				}
				if (ret==0)
				{
					x=y2+1;
					for (;x<Y;x++)
					{
						if ((LevelData.GetTileNr(x2,x)!=0)&&
							(BamCheck(x2,x,x1,y1,0)!=1))
						{
							ret=1;
							break;
						}
					}
				}
				if ((ret==0)&&(wie==1))
				{
					if (x1>x2) LevelData.GameState.Player[WhatPlayer].ScoreRecord.Score += ((x1 - x2) * LevelData.GameDefaults.DefPoints);
					else LevelData.GameState.Player[WhatPlayer].ScoreRecord.Score += ((x2 - x1) * LevelData.GameDefaults.DefPoints);
				}
			}

			if (ret!=0)
			{
				// If no straight exit works, the tiles may still meet through a bent path of empty
				// cells. CheckEdge gets wie+2, so wie 0 becomes 2 (check only) and wie 1 becomes
				// 3, whose low bit turns on blinking and scoring there.
				ret = CheckEdge(x1,y1,x2,y2,wie+2,WhatPlayer);
				if (ret == 0)
				{
					dire = AnimDirections.IMPLODE;
				}
			}
			return ret;
		} // protected int CheckLogic(...)

		/// <summary>
		/// Finds a path of empty cells from tile 1 to tile 2 that only steps toward tile 2 (cx and
		/// cy are each +1 or -1), and returns 0 if one exists. In the first pass a cell is marked
		/// when it is empty or is the target, and the cell before it in the x or the y direction is
		/// marked. A second pass removes dead ends, and with bit 1 of wie set, the cells along one
		/// kept path blink and score.
		/// </summary>
		public int
			CheckEdge(int X1, int Y1, int X2, int Y2, int wie, int WhatPlayer)
		{
			int xx  = LevelData.LevelSizeX;
			int yy  = LevelData.LevelSizeY;
			int i, j, cx, cy, ret;
			int[] matrix = new int[LevelData.GameState.LayoutX * LevelData.GameState.LayoutY];
			matrix.Initialize();

			for (i=0;i<LevelData.GameState.LayoutX*LevelData.GameState.LayoutY;i++) matrix[i]=0;

			if (X1>X2) cx = -1;
					   else cx = 1;

			if (Y1>Y2) cy = -1;
					   else cy = 1;

			// The start cell is marked by hand because it holds tile 1 and would fail the
			// empty-cell test.
			matrix[Y1*xx+X1]=1;

			// The scan begins one step before X1 because the loop adds cx first. When X1 == X2
			// each row checks only that one column, and when Y1 == Y2 the loop stops after the
			// first row.
			i=X1-cx;
			j=Y1;
			while (true)
			{
				i+=cx;
				if ((((i>=0) && (j>=0)) && (LevelData.GetTileNr(i, j)==0)) || ((i==X2) && (j==Y2)))
				{
					if ((((j*xx+i-cx>=0) && (j*xx+i-cx<matrix.Length)) && (matrix[j*xx+i-cx]==1)) || (((j-cy)*xx+i>=0) && ((j-cy)*xx+i<matrix.Length)&& (matrix[(j-cy)*xx+i]==1)))
						matrix[j*xx+i]=1;
				}
				if ((i!=X2) && (X1!=X2))
					continue;
				i=X1-cx;
				j+=cy;
				if ((j==(Y2+cy)) || (Y1==Y2)) break;
			}

			// 0 when the target cell was reached, 1 otherwise.
			ret=1-matrix[Y2*xx+X2];

			// Pruning clears every marked middle cell whose next x cell is unmarked (or that sits
			// in column X2) and whose next y cell is unmarked (or that sits in row Y2). It repeats
			// until one pass clears nothing, so only cells that still lead to tile 2 remain.
			if (ret==0)
			{
				int hits=1;
				while (hits==1)
				{
					i=X1;
					j=Y1;
					hits=0;
					while (true)
					{
						if (matrix[j*xx+i]==1)
						{
							if ((i!=X1) || (j!=Y1))
							{
								if ((i!=X2) || (j!=Y2))
								{
									if ((((j*xx+i+cx>=0) && (j*xx+i+cx<matrix.Length)) && ((j+cy)*xx+i>=0)) && ((j+cy)*xx+i<matrix.Length))
									{
										if ((((j*xx+i+cx>=0) && (matrix[j*xx+i+cx]==0)) || (i==X2)) && ((((j+cy)*xx+i>=0) && (matrix[(j+cy)*xx+i]==0)) || (j==Y2)))
										{
											matrix[j*xx+i]=0;
											hits=1;
										}
									}
								}
							}	
						}
						i+=cx;
						if ((i!=(X2+cx)) && (X1!=X2))
							continue;
						i=X1;
						j+=cy;
						if ((j==(Y2+cy)) || (Y1==Y2)) break;
					}
				}
				/* Wingeld, fudeln: */
				if ((wie & 1)==1)
				{
					i=X1;
					j=Y1;
					while ((i!=X2) || (j!=Y2))
					{
						if ((i!=X2) && (matrix[j*xx+i+cx]==1))
						{
							i+=cx;
							if ((i!=X1) || (j!=Y1))
							{
								if ((i!=X2) || (j!=Y2))
								{
									LevelData.GetTile(i,j).Blink(i + LevelData.sx1,j + LevelData.sy1, 0, LevelData.GameDefaults.DefPoints);
									LevelData.GameState.Player[WhatPlayer].ScoreRecord.Score += LevelData.GameDefaults.DefPoints;
								}
							}
							if((i > (xx-1)) || (i<0)) break;
							else continue;
						}
						j+=cy;
						if ((i!=X1) || (j!=Y1))
						{
							if ((i!=X2) || (j!=Y2))
							{
								LevelData.GetTile(i,j).Blink(i + LevelData.sx1,j + LevelData.sy1, 0, LevelData.GameDefaults.DefPoints);
								LevelData.GameState.Player[WhatPlayer].ScoreRecord.Score += LevelData.GameDefaults.DefPoints;
							}
						}
						if((j > (yy-1)) || (j< 0)) break;
					}
				} // if wingeld
			} // if ret == 0

			return ret;
		} // public int CheckEdge(...)

		/// <summary>
		/// With wie 0 it only returns 1 when both coordinates name the same cell. Otherwise it
		/// returns 1 for two different cells whose numbers are equal, or both lie in 35..38, or
		/// both lie in 39..42: 36 with 38 matches, 38 with 39 does not. Two empty cells are equal
		/// too, so callers make sure the first cell holds a tile.
		/// </summary>
		protected int
			BamCheck(int x1, int y1, int x2, int y2, int wie)
		{
			int nr1=0;
			int nr2=0;
			if (wie==0)
			{
				if((x1==x2)&&(y1==y2))return 1;else return 0;
			}
			nr1=LevelData.GetTileNr(x1,y1);
			nr2=LevelData.GetTileNr(x2,y2);

			if(((nr1>34) && (nr1<39) && (nr2>34) && (nr2<39)) || ((nr1>38) && (nr1<43) && (nr2>38) && (nr2<43)) || (nr1==nr2))
				if((x1!=x2)||(y1!=y2))
					return 1;
			return 0;
		} // protected int BamCheck(int x1, int y1, int x2, int y2, int wie)

		#endregion
		#region class frontend methods

		/* === Show Focus of registered click on either stone as causation motion controller or direct on a stone === */
		public bool KeyLeft()
		{
			// Moves the cursor to the next tile on its left, wrapping around the row. If the row
			// has no other tile, it searches further columns and jumps to the nearest tile above
			// or below in them.
			if (LevelData.GameState.TITSHOW != GameStatusFlags.GAMERUNS) return false;

			int cx = LevelData.LevelSizeX;	// alt: x_stone_res;
			int cy = LevelData.LevelSizeY;	// alt: y_stone_res;

			int nextY = 0;

			int tKeyX;
			int tKeyY;
			int i, j;

			// The tile under the old cursor is unmarked before the cursor moves.
			this.MarkStone(false,LevelData.GameState.chalwer);

			tKeyX = gKeyX;
			tKeyY = gKeyY;
			i = 0;
			// Stops at the first non-empty cell or after cx steps. A row whose only tile is the
			// current one also ends with i == cx, because the search wraps back to the start.
			do {
				gKeyX--;
				if( gKeyX < 0 ) gKeyX = cx-1;
				i++;
			} while( (i<cx) && (LevelData.GetTileNr(gKeyX,gKeyY)==0) );

			if (i<cx)
			{
				this.ShowBigStone(gKeyX,gKeyY,1,LevelData.GameState.chalwer);
			}
			else
			{
				// In the fallback the cursor steps left once here and once more inside the loop,
				// so the first column checked is two to the left. For every empty cell reached,
				// rows are tried one below, one above, two below and so on, with wrap.
				i = 0;
				gKeyX--;
				if( gKeyX < 0 ) gKeyX = cx-1;
				do {
					gKeyX--;
					if( gKeyX < 0 ) gKeyX = cx-1;
					i++;
					if (LevelData.GetTileNr(gKeyX,gKeyY)==0)
					{
						j = 0 ;
						do
						{
							j++;
							nextY = gKeyY + j;
							if (nextY >= cy) nextY = 0;
							if (LevelData.GetTileNr(gKeyX,nextY)>0 ) break;
							nextY = gKeyY - j;
							if (nextY < 0) nextY = cy-1;
						} while ((LevelData.GetTileNr(gKeyX,nextY)<=0)&&(j<cy));
						if ( j< cy )
						{
							gKeyY = nextY;
							break;
						}
					}
				} while((i<cx) && (LevelData.GetTileNr(gKeyX,gKeyY)==0));
				if (i<cx)
				{
					this.ShowBigStone(gKeyX,gKeyY,1,LevelData.GameState.chalwer); 
				}
			}
			// The direction from the old to the new cell drives the mark animation, and the view
			// pans by 20 units per tile from the board centre. With LevelSizeX 8 and gKeyX 1 the x
			// offset is (1-4)*20 = -60; y uses -20 so a lower row gives a negative offset.
			AnimDirections Dir = CalcDirection(tKeyX,tKeyY,gKeyX,gKeyY);
			MarkStone(true, Dir, LevelData.GameState.chalwer);
			RenderEngine.PlaySound(SoundIDs.HOVER,gKeyX,gKeyY,0);
			RenderEngine.SetDistanceAbs((gKeyX - LevelData.LevelSizeX/2) * 20,
				(gKeyY - LevelData.LevelSizeY/2) * -20,0.0f);
			return true;
		} // public bool KeyLeft()

		public bool KeyRight()
		{
			// Same search as KeyLeft but stepping right with wrap to column 0. Its fallback also
			// skips one column and then searches rows in the columns it reaches.
			int m_XSTR; // alt: x_stone_res;
			int m_YSTR; // alt: y_stone_res;
			int tKeyX;
			int tKeyY;
			int cnt, j, nextY;

			if (LevelData.GameState.TITSHOW != GameStatusFlags.GAMERUNS) return false;

			m_XSTR = LevelData.LevelSizeX;
			m_YSTR = LevelData.LevelSizeY;

			MarkStone(false,LevelData.GameState.chalwer);

			tKeyX = gKeyX;
			tKeyY = gKeyY;
			cnt=0;
			do
			{
				gKeyX++;
				if ( gKeyX >= m_XSTR ) gKeyX = 0;
				cnt++;
			} while((cnt < m_XSTR) && (LevelData.GetTileNr(gKeyX,gKeyY) == 0));

			if (cnt < m_XSTR)
			{
				this.ShowBigStone(gKeyX,gKeyY,1,LevelData.GameState.chalwer);
				// .. now PlaySound will be !!! Done in ShowBigStone !!! - why - only ShowBigStone can know, because we could be in SelectMode
			}
			else
			{
				cnt = 0;
				gKeyX++;
				if ( gKeyX >= m_XSTR ) gKeyX = 0;
				do
				{
					gKeyX++;
					if (gKeyX >= m_XSTR ) gKeyX = 0;
					cnt++;
					if (LevelData.GetTileNr(gKeyX,gKeyY) == 0)
					{
						j = 0;
						do
						{
							j++;
							nextY = gKeyY + j;
							if ( nextY >= m_YSTR )
								nextY = 0; 
							if (LevelData.GetTileNr(gKeyX,nextY) > 0 ) break;
							nextY = gKeyY - j;
							if ( nextY < 0 )
								nextY = (m_YSTR-1);
						} while ((LevelData.GetTileNr(gKeyX,nextY) <= 0) && (j < m_YSTR));
						if ( j < m_YSTR )
						{
							gKeyY = nextY;
							break;
						}
					}
				} while ((cnt < m_XSTR) && (LevelData.GetTileNr(gKeyX,gKeyY) == 0));

				if (cnt < m_XSTR)
				{
					this.ShowBigStone(gKeyX,gKeyY,1,LevelData.GameState.chalwer);
				}
			}
			AnimDirections Dir = CalcDirection(tKeyX,tKeyY,gKeyX,gKeyY);
			MarkStone(true, Dir, LevelData.GameState.chalwer);
			RenderEngine.PlaySound(SoundIDs.HOVER,gKeyX,gKeyY,0);
			RenderEngine.SetDistanceAbs((gKeyX - LevelData.LevelSizeX/2) * 20,
										(gKeyY - LevelData.LevelSizeY/2) * -20,0.0f);
			return true;
		} // public bool KeyRight()

		public bool KeyDown()
		{
			// Moves the cursor down its column with wrap to row 0. If the column is empty apart
			// from the cursor cell, the fallback skips a row and, in each empty cell, looks one
			// column right, one left, two right and so on.
			int m_XSTR = LevelData.LevelSizeX;	// alt: x_stone_res;
			int m_YSTR = LevelData.LevelSizeY;	// alt: y_stone_res;
			int tKeyX, tKeyY, cnt, j, nextX;

			if (LevelData.GameState.TITSHOW != GameStatusFlags.GAMERUNS) return false;

			MarkStone(false,LevelData.GameState.chalwer);

			tKeyX = gKeyX;
			tKeyY = gKeyY;
			cnt=0;
			do
			{
				gKeyY++;
				if ( gKeyY >= m_YSTR ) gKeyY = 0;
				cnt++;
			} while((cnt < m_YSTR) && (LevelData.GetTileNr(gKeyX,gKeyY) == 0));

			if (cnt < m_YSTR)
			{
				this.ShowBigStone(gKeyX,gKeyY,1,LevelData.GameState.chalwer);
			}
			else
			{
				cnt = 0;
				gKeyY++;
				if ( gKeyY >= m_YSTR ) gKeyY = 0;
				do
				{
					gKeyY++;
					if (gKeyY >= m_YSTR ) gKeyY = 0;
					cnt++;
					if (LevelData.GetTileNr(gKeyX,gKeyY) == 0)
					{
						j = 0;
						do
						{
							j++;
							nextX = gKeyX + j;
							if ( nextX >= m_XSTR )
								nextX = 0; 
							if (LevelData.GetTileNr(nextX,gKeyY) > 0 ) break;
							nextX = gKeyX - j;
							if ( nextX < 0 )
								nextX = (m_XSTR-1);
						} while ((LevelData.GetTileNr(nextX,gKeyY) <= 0) && (j < m_XSTR));
						if ( j < m_XSTR )
						{
							gKeyX = nextX;
							break;
						}
					}
				} while ((cnt < m_YSTR) && (LevelData.GetTileNr(gKeyX,gKeyY) == 0));

				if (cnt < m_YSTR)
				{
					this.ShowBigStone(gKeyX,gKeyY,1,LevelData.GameState.chalwer);
				}
			}
			// As in the sideways moves, a HOVER sound and a view pan follow even if no tile was
			// found.
			AnimDirections Dir = CalcDirection(tKeyX,tKeyY,gKeyX,gKeyY);
			
			MarkStone(true, Dir, LevelData.GameState.chalwer);
			RenderEngine.PlaySound(SoundIDs.HOVER,gKeyX,gKeyY,0);
			RenderEngine.SetDistanceAbs((gKeyX - LevelData.LevelSizeX/2) * 20,
										(gKeyY - LevelData.LevelSizeY/2) * -20,0.0f);
			return true;
		} // public bool KeyDown()

		public bool KeyUp()
		{
			// Same column search as KeyDown but upward, wrapping from row 0 to the last row.
			int m_XSTR = LevelData.LevelSizeX; // alt: x_stone_res;
			int m_YSTR = LevelData.LevelSizeY; // alt: y_stone_res
			int tKeyX, tKeyY, cnt, j, nextX;

			if (LevelData.GameState.TITSHOW != GameStatusFlags.GAMERUNS) return false;

			MarkStone(false,LevelData.GameState.chalwer);

			tKeyX = gKeyX;
			tKeyY = gKeyY;
			cnt=0;
			do
			{
				gKeyY--;
				if ( gKeyY < 0 ) gKeyY = m_YSTR-1;
				cnt++;
			} while((cnt < m_YSTR) && (LevelData.GetTileNr(gKeyX,gKeyY) == 0));

			if (cnt < m_YSTR)
			{
				this.ShowBigStone(gKeyX,gKeyY,1,LevelData.GameState.chalwer);
			}
			else
			{
				cnt = 0;
				gKeyY--;
				if ( gKeyY < 0 ) gKeyY = m_YSTR-1;
				do {
					gKeyY--;
					if (gKeyY < 0 ) gKeyY = m_YSTR-1;
					cnt++;
					if (LevelData.GetTileNr(gKeyX,gKeyY) == 0 )
					{
						j = 0;
						do
						{
							j++;
							nextX = gKeyX + j;
							if ( nextX >= m_XSTR ) nextX = 0; 
							if (LevelData.GetTileNr(nextX,gKeyY) > 0 ) break;
							nextX = gKeyX - j;
							if ( nextX < 0 ) nextX = (m_XSTR-1);
						} while ((LevelData.GetTileNr(nextX,gKeyY) <= 0) && (j < m_XSTR));
						if ( j < m_XSTR )
						{
							gKeyX = nextX;
							break;
						}
					}
				} while((cnt < m_YSTR) && (LevelData.GetTileNr(gKeyX,gKeyY) == 0));

				if (cnt < m_YSTR)
				{
					this.ShowBigStone(gKeyX,gKeyY,1,LevelData.GameState.chalwer);
				}
			}
			AnimDirections Dir = CalcDirection(tKeyX,tKeyY,gKeyX,gKeyY);
			
			MarkStone(true, Dir, LevelData.GameState.chalwer);
			RenderEngine.PlaySound(SoundIDs.HOVER,gKeyX,gKeyY,0);
			RenderEngine.SetDistanceAbs((gKeyX - LevelData.LevelSizeX/2) * 20,
										(gKeyY - LevelData.LevelSizeY/2) * -20,0.0f);
			return true;
		} // public bool KeyUp()

		/* === "Hints" ShowNextMove === */
		public bool
			ShowNextMove()
		{
			// Hint handler per mode. In solitaire a hint always costs points through NoPair, and a
			// board without a pair offers a new game. Tournament and challenge mode first confirm
			// at zero hints and then end the game or move on to the next round when no pair is
			// left. It always returns true.
			int b;
			string dMsg;
			switch(LevelData.GameState.CurrentMode)
			{
				case GameModis.PL_SOLIT:
					if (NoPair(1,LevelData.GameState.chalwer)==1)
					{
						dMsg = "No matching pair left, do you want to play again?";

						PJBaseDialog dlg = new PJBaseDialog(dMsg);
						DialogResult result = dlg.ShowDialog();
						if ((result == DialogResult.OK)||(result == DialogResult.Yes))
						{
							StartGame();
						}
						else EndGame();
					}
					break;
				case GameModis.PL_TOURN:
					// Only an explicit No stops the hint; any other dialog result goes on.
					if (LevelData.GameState.CurrentPlayer().helps==0)
					{
						dMsg = "You have no more hints left, if you click YES and you do not have removed enough tiles, yet, the game will end, do you want to try your luck?";
						PJBaseDialog dlg = new PJBaseDialog(dMsg);
						DialogResult result = dlg.ShowDialog();
						if (result == DialogResult.No) break;
					}
					// Tournament takes the hint before searching, so a hint used at 0 leaves helps
					// at -1 and ends the game even though a pair was just flashed.
					LevelData.GameState.CurrentPlayer().helps--;
					b = NoPair(1,LevelData.GameState.chalwer);
					if (LevelData.GameState.StonesLeft <= LevelData.MinPiece && b==1)
					{
						// Clearing down to MinPiece with no pair left pays
						// SecondsAllowed*10*SkillLevel: 120 ticks left at skill 2 gives 2400.
						LevelData.GameState.CurrentPlayer().ScoreRecord.Score += LevelData.GameState.SecondsAllowed * 10 * LevelData.GameDefaults.SkillLevel;
						NextRound();
					}
					else if(b==1 || LevelData.GameState.CurrentPlayer().helps<0)
					{
						HintWasLast=true;
						EndGame();
					}
					break;
				case GameModis.PL_CHALL:
					if (LevelData.GameState.CurrentPlayer().helps==0)
					{
						dMsg = "You have no more hints left, if you click YES and you do not have removed enough tiles, yet, the game will end, do you want to try your luck?";
						PJBaseDialog dlg = new PJBaseDialog(dMsg);
						DialogResult result = dlg.ShowDialog();
						if (result == DialogResult.No) break;
					}

					b = NoPair(1,LevelData.GameState.chalwer);
					// In challenge mode only the host may open a new round; it does so without
					// spending a hint. A guest in the same spot goes to the other branch and ends
					// its game.
					if (LevelData.GameState.StonesLeft <= LevelData.MinPiece && b == 1 && MPData != null && MPData.isHost)
					{
						NextRound();
					}
					else
					{
						LevelData.GameState.CurrentPlayer().helps--;
						if(b==1 || LevelData.GameState.CurrentPlayer().helps<0)
						{
							EndGame();
						}
					}
					break;
			} // switch
			return true;
		} // public bool ShowNextMove()

		/* === Highlighit the first stone below screen-coordinates ; secluded from external temporary parms === */
		public bool
			OnHover(int lP1, int lP2)
		{
			// Moves the cursor to the tile under the pointer and marks it, returning true only
			// when the cursor really moved to a non-empty tile. Pixels outside the board, the same
			// cell or an empty cell return false.
			int x, y;
			PJTiles TappedTile;
			PJTiles LastTile;

			if (LevelData.GameState.TITSHOW != GameStatusFlags.GAMERUNS) return false;
			
			x = lP1;
			y = lP2;

			if (!RenderEngine.GetStoneCoordsFromScreenPixels(ref x,ref y)) return false;
			
			if (!((x == gKeyX) && (y == gKeyY)))
			{
				TappedTile = LevelData.GetTile(x,y);
				if ((TappedTile!=null)&&(TappedTile.StoneNr > 0))
				{
					LastTile = LevelData.GetTile(gKeyX,gKeyY);
					if (LastTile != null) LastTile.Unmark();

					AnimDirections Dir = CalcDirection(gKeyX,gKeyY,x,y);

					gKeyX = x;
					gKeyY = y;
					TappedTile.Mark(Dir);

					// Send ==> handle triggers!
					if (LevelData.GameState.CurrentMode == GameModis.PL_CHALL)
					{
						MPTelegram MPLocalToHostTele = new MPTelegram(this.MPData.VisitorID);
						MPLocalToHostTele.TelegramType = TelegramTypes.Move;
						MPLocalToHostTele.Body = new MPMoveInfo();
						((MPMoveInfo)(MPLocalToHostTele.Body)).MoveType = (byte)MoveTypes.Mark;
						((MPMoveInfo)(MPLocalToHostTele.Body)).MoveDirection = (byte)Dir;
						((MPMoveInfo)(MPLocalToHostTele.Body)).PosX = (byte)gKeyX;
						((MPMoveInfo)(MPLocalToHostTele.Body)).PosY = (byte)gKeyY;
						this.MPData.Add2OutQues(MPLocalToHostTele);
					}

					RenderEngine.PlaySound(SoundIDs.HOVER,x,y,0);
					return true;
				}
			}
			return false;
		} // public bool OnHover(int lP1, int lP2)

		/// <summary>
		/// A change in x wins over a change in y: (5,2) to (3,7) gives LEFT. The same cell gives
		/// IMPLODE.
		/// </summary>
		public static AnimDirections CalcDirection(int LastX, int LastY, int NewX, int NewY)
		{
			AnimDirections Dir = AnimDirections.IMPLODE;
			if (LastX > NewX) Dir = AnimDirections.LEFT;
			else if (LastX < NewX) Dir = AnimDirections.RIGHT;
			else if (LastY > NewY) Dir = AnimDirections.UP;
			else if (LastY < NewY) Dir = AnimDirections.DOWN;
			return Dir;
		}

		/*** === bool OnLeftMouseButton(int lP1, int lP2, int how, int Originator) === ***/
		public bool
			OnLeftMouseButton(int lP1, int lP2, int how, int Originator)
		{
			// Originator was init = -1 ==> 'Do nothing!' because of not having been triggered internally !
			if ((LevelData.GameState.TITSHOW != GameStatusFlags.GAMERUNS)||(Originator < 0)) return false;

			// Only show the current state of visual orientation in click-catching over playboard
			if ((how & 4) != 0)
			{
				// Bit 4 of how takes the click at the cursor and not at lP1/lP2.
				lP1 = this.gKeyX;
				lP2 = this.gKeyY;
			}

			// The cursor tile is unmarked first. Bit 2 stops right after that, giving visual
			// feedback only.
			MarkStone(false,Originator);
			
			// In this case, only visual feedback is wanted!
			if ((how & 2) != 0) return false; // just shown a "becoming selected"-visual indicator

			int cx = LevelData.LevelSizeX;	// alt: x_stone_res;
			int cy = LevelData.LevelSizeY;	// alt: y_stone_res;

			int x, y;
			bool tres = true;

			x = lP1;
			y = lP2;

			// Bit 1 means lP1/lP2 are already tile indices; without it they are screen pixels, and
			// tres records whether the conversion hit the board.
			if ((how & 1) == 0) // not a wheel
			{
				tres = RenderEngine.GetStoneCoordsFromScreenPixels(ref x, ref y);
			}

			// The clicked cell must be the one ShowBigStone last recorded. The Select telegram
			// path calls ShowBigStone with the same cell first, so replayed clicks pass this
			// check.
			if ((x < 0) || (y < 0) || (this.bigStoneX != x) || (this.bigStoneY != y)) return false;

			// A click on an empty cell, or on pixels that missed the board, plays NOSTONE except
			// in challenge mode and does nothing else.
			if ((LevelData.GetTileNr(x,y) == 0) || (((how & 1) == 0) && !tres)) // only called from UI click event
			{
				if (LevelData.GameState.CurrentMode != GameModis.PL_CHALL)
				{
					RenderEngine.PlaySound(SoundIDs.NOSTONE,x,y,0);
				}
				return false;
			}

			this.XX1 = x;
			this.YY1 = y;

			AnimDirections Dir = CalcDirection(gKeyX,gKeyY,x,y);

			gKeyX = x;
			gKeyY = y;

			// Send ==> handle triggers!
			if (((how & 8) == 0) && (LevelData.GameState.CurrentMode == GameModis.PL_CHALL))
			{
				MPTelegram MPLocalToHostTele = new MPTelegram(this.MPData.VisitorID);
				MPLocalToHostTele.TelegramType = TelegramTypes.Move;
				MPLocalToHostTele.Body = new MPMoveInfo();
				((MPMoveInfo)(MPLocalToHostTele.Body)).MoveType = (byte)MoveTypes.Select;
				((MPMoveInfo)(MPLocalToHostTele.Body)).PosX = (byte)this.XX1;
				((MPMoveInfo)(MPLocalToHostTele.Body)).PosY = (byte)this.YY1;
				this.MPData.Add2OutQues(MPLocalToHostTele);
			}

			if (this.butstate == 0)
			{
				// If Select returns 0, butstate stays 0 and the next click is again a first click.
				// XX2/YY2 copy the first tile so the next click can be compared with it.
				this.butstate = LevelData.GetTile(this.XX1,this.YY1).Select();
				RenderEngine.PlaySound(SoundIDs.SELECTSTONE,x,y,0);
				this.XX2 = this.XX1;
				this.YY2 = this.YY1;
			}
			else
			{
				int rc;
				long pp;

				// A second click on the same cell fails BamCheck, so it falls to rc = 1 and undoes
				// the selection below.
				if (BamCheck(this.XX1,this.YY1,this.XX2,this.YY2,1) == 1)
				{
					pp = LevelData.GameState.Player[Originator].ScoreRecord.Score;
					rc = CheckLogic(this.XX1,this.YY1,this.XX2,this.YY2,ref Dir,1,Originator);
					// In kids mode any matching pair is accepted as IMPLODE and pays 10 more on
					// top of what CheckLogic already added.
					if (LevelData.GameDefaults.KidsMode) // Avoids frightening with complex "closing" algorithm
					{
						LevelData.GameState.Player[Originator].ScoreRecord.Score += 10;
						Dir = AnimDirections.IMPLODE;
						rc = 0;
					}
					if (rc == 0)
					{
						// IMPLODE removals pass DefPoints to StoneValid for display, while
						// straight exits pass the score CheckLogic just added.
						if(Dir == AnimDirections.IMPLODE)
						{
							pp = LevelData.GameDefaults.DefPoints;
						}
						else pp = LevelData.GameState.Player[Originator].ScoreRecord.Score - pp;

						StoneValid(Dir,(int) pp, Originator);
					}
				}
				else rc = 1;

				if (rc != 0)
				{
					if ((this.XX1 == this.XX2)&&(this.YY1 == this.YY2))
					{
						this.butstate = 0;
						RenderEngine.PlaySound(SoundIDs.UNDOSTONE,this.XX1,this.YY1,0);
						LevelData.GetTile(this.XX1,this.YY1).Unselect();
					}
					else
					{
						this.butstate=0;
						RenderEngine.PlaySound(SoundIDs.WRONGSTONE,this.XX1,this.YY1,0);
						// A wrong pair costs 5*DefPoints with a floor of zero: with DefPoints 5 a
						// score of 30 drops to 5, and a score of 25 or less drops to 0.
						if (LevelData.GameState.Player[Originator].ScoreRecord.Score > ((long) 5 * LevelData.GameDefaults.DefPoints))
						{
							LevelData.GameState.Player[Originator].ScoreRecord.Score -= ((long) 5 * LevelData.GameDefaults.DefPoints);
						}
						else LevelData.GameState.Player[Originator].ScoreRecord.Score = 0;
						// Only the first tile was selected; the newly clicked one never was, and
						// butstate is 0 again, so the next click starts a new pair.
						LevelData.GetTile(this.XX2,this.YY2).Unselect();
						this.XX2 = 0;
						this.YY2 = 0;
					}
				}
			}
			return true;
		} // public bool OnLeftMouseButton(int lP1, int lP2, int how, int Originator)

		/* === Highlighit the currently selected stone === */
		public bool
			MarkStone(bool MarkIt, int Originator)
		{
			// Overload that marks without a travel direction.
			return MarkStone(MarkIt, AnimDirections.IMPLODE, Originator);
		} // public bool MarkStone(bool MarkIt)

		public bool
			MarkStone(bool MarkIt, AnimDirections dire, int Originator)
		{
			// Returns false when the cursor cell has no tile object, and otherwise returns MarkIt.
			RenderEngine.MaxStone();
			PJTiles TappedTile = LevelData.GetTile(gKeyX,gKeyY);
			if (TappedTile==null) return false;
			if (MarkIt)TappedTile.Mark(dire);
			else TappedTile.Unmark();

			// Send ==> handle triggers!
			if (MarkIt && (LevelData.GameState.CurrentMode == GameModis.PL_CHALL) && (Originator != this.MPData.VisitorID))
			{
				if (this.MPData.isHost || (Originator != 0)) // be admitted if host or my own event
				{
					MPTelegram MPLocalToHostTele = new MPTelegram(this.MPData.VisitorID);
					MPLocalToHostTele.TelegramType = TelegramTypes.Move;
					MPLocalToHostTele.Body = new MPMoveInfo();
					((MPMoveInfo)(MPLocalToHostTele.Body)).MoveType = (byte)MoveTypes.Mark;
					((MPMoveInfo)(MPLocalToHostTele.Body)).MoveDirection = (byte)dire;
					((MPMoveInfo)(MPLocalToHostTele.Body)).PosX = (byte)gKeyX;
					((MPMoveInfo)(MPLocalToHostTele.Body)).PosY = (byte)gKeyY;
					this.MPData.Add2OutQues(MPLocalToHostTele);
				}
			}
			return MarkIt;
		} // public bool MarkStone(bool MarkIt, AnimDirections dire)

		/// <summary>
		/// Removes the pair in XX1/YY1 and XX2/YY2, shows Score split between the two tiles and
		/// decides whether the round is over. It always returns 0.
		/// </summary>
		protected int
			StoneValid(AnimDirections dire, int Score, int Originator)
		{
			int t=0;

			LevelData.DeleteTile(this.XX1,this.YY1, dire);
			LevelData.DeleteTile(this.XX2,this.YY2, dire);

			// Each tile shows half the points with integer division: Score 15 shows 7 on each.
			LevelData.GetTile(this.XX1,this.YY1).Blink(this.XX1 + LevelData.sx1,this.YY1 + LevelData.sy1, 0, Score/2);
			LevelData.GetTile(this.XX2,this.YY2).Blink(this.XX2 + LevelData.sx1,this.YY2 + LevelData.sy1, 0, Score/2);

			butstate=0;
			LevelData.GameState.StonesLeft = LevelData.GameState.StonesLeft - 2;
			// If the board bounds shrank, the stone sizes are recomputed and the cursor is marked
			// again, because the resize changes how tiles are drawn.
			if (LevelData.SetStoneBoundaries(1,out t))
			{
				RenderEngine.RecalcStonesSizes(true);
				MarkStone(true,dire,Originator);
			}

			// The round ends when no same-kind pair remains anywhere, or when no reachable pair
			// remains and either few stones are left or the game is solitaire.
			if (NoCombi()==1 || ((LevelData.GameState.StonesLeft<=LevelData.MinPiece || LevelData.GameState.CurrentMode == GameModis.PL_SOLIT) && (NoPair(0,Originator)==1)))
			{
				switch(LevelData.GameState.CurrentMode)
				{
					case GameModis.PL_SOLIT:
						string dMsg = "Super, now the sun can shine ! Once again ?";
								  // NoCombi is 1 when no pairs are left at all, which counts as a
								  // cleared board; otherwise the solitaire board is stuck.
								  if (NoCombi() == 1)
								  {
									  RenderEngine.PlaySound(SoundIDs.HISCORE, 0, 0, 0);
								  }
								  else
								  {
									  RenderEngine.PlaySound(SoundIDs.ENDROUND, 0, 0, 0);
									  dMsg = "Sorry, but no combination left ! Once again ?";
								  }
								  PJBaseDialog dlg = new PJBaseDialog(dMsg);
								  DialogResult result = dlg.ShowDialog();
								  if ((result == DialogResult.OK)||(result == DialogResult.Yes))
								  {
									  StartGame();
								  }
								  else EndGame();
								break;
					case GameModis.PL_CHALL:
						// In challenge mode guests never start a round; they wait for the host's
						// LevelLayout telegram.
						if (MPData != null && !MPData.isHost) break;
						NextRound();
						break;
					case GameModis.PL_TOURN:
					default:
						NextRound();break;
				}
			}
			else
			{
				RenderEngine.PlaySound(SoundIDs.BIGSTONE, this.XX1, this.YY1, 0);
			}

			if (LevelData.GameState.CurrentMode == GameModis.PL_CHALL)
			{
				// Challenge mode also counts the removed stones and adds a flat 5*SkillLevel,
				// after any round change above.
				LevelData.GameState.Player[Originator].pstones += 2;
				LevelData.GameState.Player[Originator].ScoreRecord.Score += (5 * LevelData.GameDefaults.SkillLevel); // freute :-)
			}

			return 0;
		} // protected int StoneValid()

		public bool
			NextRound()
		{
			// Starts the next board: an optional tournament score dialog, level and score
			// bookkeeping, a new tile set, and in challenge mode players and tiles sent to peers.
			// It always returns true.
			GameStatusFlags savedState;
			int showFlag, i;

			// The score dialog is shown between tournament rounds but not right after StartGame,
			// because JustStarted is only cleared further down.
			if (!LevelData.GameState.JustStarted && (LevelData.GameState.CurrentMode == GameModis.PL_TOURN) && (LevelData.GameDefaults.Zwischenspiel) && (LevelData.GameState.CurrentLevel >= 0))
			{
				// The state is paused while the modal dialog is open and put back afterwards.
				savedState = LevelData.GameState.TITSHOW;
				LevelData.GameState.TITSHOW = GameStatusFlags.GAMEPAUSED;
				showFlag = 4;
				if (LevelData.GameState.CurrentMode == GameModis.PL_CHALL)
				{
					showFlag = 5;
				}
				PJHiscDlg dlg = new PJHiscDlg(LevelData.GameDefaults.DeviceType,RenderEngine,LevelData.GameState,showFlag);
				dlg.ShowDialog();
				LevelData.GameState.TITSHOW = savedState;
			}
			System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.WaitCursor;

			LevelData.GameState.JustStarted = false;
			LevelData.GameState.CurrentLevel += 1;
			if (LevelData.GameState.CurrentMode != GameModis.PL_SOLIT)
			{
				if (LevelData.GameDefaults.UpdateStartLevel)
				{
					// StartRound is stored as the level after this one, so a later game can begin
					// there.
					LevelData.GameDefaults.StartRound = LevelData.GameState.CurrentLevel + 1;
					LevelData.GameDefaults.Save();
				}
				// xtra4 holds the number of levels played in this game: starting at 3 and now on 5
				// gives "2".
				LevelData.GameState.CurrentPlayer().ScoreRecord.xtra4 = JCh.CStr(LevelData.GameState.CurrentLevel-LevelData.GameState.InitStartLevel);
				LevelData.GameState.ScoreBoard.PostScore(LevelData.GameState.CurrentPlayer().ScoreRecord,true);
			}
			// Input is blocked while the board is rebuilt.
			LevelData.GameState.TITSHOW = GameStatusFlags.GAMEPAUSED;
			i = 0;

			// Mode 2 gives back in i the value that InitializeTileSet is called with.
			if (LevelData.SetStoneBoundaries(2,out i))
			{// move rest of loop to the SPAWNger, when update on Y finished:
				RenderEngine.RecalcStonesSizes(false);
			}
			LevelData.InitializeTileSet(i); //<= first set tiles to 2.
			CleanPlayField();
			if (LevelData.GameState.CurrentMode == GameModis.PL_CHALL)
			{
				// Both calls return at once unless this instance is the host.
				SendPlayerInfo(0);
				SendTilesToPlayer(0);
			}
			// Every player gains one hint per round.
			for (i=0;i<LevelData.GameState.mPlayers;i++) LevelData.GameState.Player[i].helps++;

			if (LevelData.GameState.CurrentMode != GameModis.PL_CHALL)
			{
				// Challenge-mode state is not saved locally.
				LevelData.GameState.Save();
			}
			RenderEngine.PlaySound(SoundIDs.NEWROUND,0,0,0);

			// The round ends in GAMEMPSTART, not GAMERUNS, so every input handler here ignores
			// events until the state changes to GAMERUNS.
			LevelData.GameState.TITSHOW = GameStatusFlags.GAMEMPSTART; //Must be set in RenderEngine.SpawnTile ;-/
			System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Default;

			return true;
		} // public bool NextRound()

		/* === Show the Stone, the caller is pointing at === */
		public bool
			ShowBigStone(int lP1, int lP2, int how, int Originator)
		{
			// Returns false only before the game is initialised, and true in every other case. The
			// cursor tile is unmarked even when the game is not running.
			if (LevelData.GameState.TITSHOW == GameStatusFlags.GAMEENIT) return false;

			if ((how & 4) != 0)
			{
				lP1 = this.gKeyX;
				lP2 = this.gKeyY;
			}

			int posx = 0;
			int posy = 0;

			MarkStone(false, Originator);

			if (LevelData.GameState.TITSHOW != GameStatusFlags.GAMERUNS) return true;
			posx = lP1;
			posy = lP2;

			bool tres = true; // Implicit, if wheel was used

			// Bit 1 of how means the coordinates are already tile indices, as in
			// OnLeftMouseButton.
			if ((how & 1) == 0)
			{
				tres = RenderEngine.GetStoneCoordsFromScreenPixels(ref posx, ref posy);
			}

			// Stored before any check, so a miss still updates the pointed cell; a later click
			// there then fails the tile-number check.
			this.bigStoneX = posx;
			this.bigStoneY = posy;

			//no hit on a field stone, hover over and turn it off!
			if (((how & 1) == 0) && !tres)
			{
				RenderEngine.PlaySound(SoundIDs.NOSTONE,posx,posy,0);
				
				#region ShowScore-Region: If below, turn it off and recalc
				// Pointing below the last tile row while the score is shown turns the score
				// display off and gives its space back to the stones.
				if ((posy >= LevelData.LevelSizeY) && LevelData.GameDefaults.ShowScore)
				{
					LevelData.GameDefaults.ShowScore = false;
					RenderEngine.RecalcStonesSizes(true);
					this.MarkStone(true,AnimDirections.IMPLODE,Originator);
				}
				#endregion

				return true;
			}
			
			int oTileNr = LevelData.GetTileNr(posx, posy);
			// The stone tip uses the tile number under the pointer; BIGSTONE plays only when the
			// engine reports that a tip was shown.
			bool bRet = RenderEngine.ShowStoneTip(LevelData.GameDefaults.ShowStoneTips, oTileNr, posx, posy);
			if (bRet) RenderEngine.PlaySound(SoundIDs.BIGSTONE,posx,posy,0);

			return true;
		} // public bool ShowBigStone(int lP1, int lP2)
		
		/* === === === === */
		public bool
			OnTimer()
		{
			// Called once per tick. While a game runs it handles presence posts, stone revival,
			// multiplayer broadcasts and the countdown; otherwise it only sends a presence refresh
			// every 181 ticks.
			if (LevelData.GameState.TITSHOW == GameStatusFlags.GAMERUNS)
			{
				if (LevelData.GameState.CurrentMode != GameModis.PL_SOLIT)
				{
					PresenceCnt++;
					// Every 60 ticks the current player's score and level count are posted, and in
					// challenge mode, or when this instance is the host, the web session is
					// updated.
					if (PresenceCnt%60==0)
					{
						LevelData.GameState.CurrentPlayer().ScoreRecord.xtra4 = JCh.CStr(LevelData.GameState.CurrentLevel-LevelData.GameState.InitStartLevel);
						LevelData.GameState.ScoreBoard.PostScore(LevelData.GameState.CurrentPlayer().ScoreRecord,true);
						if (LevelData.GameState.CurrentMode == GameModis.PL_CHALL || this.MPData.isHost)
						{
							this.MPData.Lobby.MPUpdateWebSession(LevelData.GameState.GetAlives(), true);
						}
					}
					// Every MaxSecs ticks in tournament mode, or as host, empty cells can come
					// back. MaxSecs must not be zero here, because % by zero throws.
					if (PresenceCnt%LevelData.GameDefaults.MaxSecs==0 && (LevelData.GameState.CurrentMode == GameModis.PL_TOURN || this.MPData.isHost))
					{
						// run a cycle to be sure that at least one stone is revived:
						byte stonetype = (byte) (JCh.Rnd.Next(42) + 1); // the stone kinds are 1 to 42; 0 is an empty place
						// Both revived cells share one stone kind, so they form a matching pair.
						// Each empty cell has a 1 in 100 chance per visit, with at most 10 passes
						// over the tile set, so a cycle can revive none.
						int revived = 0;
						for(int run=0;(revived < 2) && (run<10);run++)
						{
							for (int can=0;(revived<2)  && (can<LevelData.currentTileSet.Length);can++)
							{
								if (LevelData.currentTileSet[can].StoneNr == 0 && JCh.Rnd.Next(100) == 0)
								{
									LevelData.GameState.Tiles[can] = stonetype;
									LevelData.currentTileSet[can].Create(stonetype,(can % LevelData.GameState.LayoutX),(can / LevelData.GameState.LayoutX),0);
									RenderEngine.SpawnTile(can); // Will set abs. stones
									LevelData.GameState.StonesLeft++;
									revived++;
									// The host sends every revived cell as a Create move whose
									// MoveDirection field carries the stone kind; OnMPEvents reads
									// it back the same way.
									if (this.MPData.isHost)
									{// Send ==> handle triggers!
										MPTelegram tele = new MPTelegram(0); // from host to both local and remote clients!
										tele.TelegramType = TelegramTypes.Move;
										tele.Body = new MPMoveInfo();
										((MPMoveInfo)(tele.Body)).MoveType = (byte)MoveTypes.Create;
										((MPMoveInfo)(tele.Body)).MoveDirection = stonetype;
										((MPMoveInfo)(tele.Body)).PosX = (byte)(can % LevelData.GameState.LayoutX);
										((MPMoveInfo)(tele.Body)).PosY = (byte)(can / LevelData.GameState.LayoutX);
										this.MPData.Add2OutQues(tele);
									}
								}
							}
						}
						
						if (revived > 0)
						{
							// Revived cells may lie outside the current board bounds, so the
							// bounds and stone sizes are recomputed.
							if (LevelData.SetStoneBoundaries(1,out revived))
							{
								RenderEngine.RecalcStonesSizes(true);
							}
						}
					}
				}
				switch (LevelData.GameState.CurrentMode)
				{
					case GameModis.PL_CHALL:
						// The host multicasts on every tick, sends scores every 5 ticks and a full
						// sync every 30, all keyed to PresenceCnt.
						if (this.MPData != null && MPData.isHost)
						{
							MPData.Lobby.SendMultiCast(true);
							if (PresenceCnt%5 == 0) SendScoreUpdate(0);
							if (PresenceCnt % 30 == 0) SendSyncTelegram(0);
						}
						// When SecondsAllowed drops below 1 the game ends and OnTimer returns
						// false: a value of 1 becomes 0 on this tick and ends the game.
						LevelData.GameState.SecondsAllowed = LevelData.GameState.SecondsAllowed - 1;
						if (LevelData.GameState.SecondsAllowed < 1)
						{
							this.EndGame();
							return false;
						}
						break;
					case GameModis.PL_TOURN:
						LevelData.GameState.SecondsAllowed = LevelData.GameState.SecondsAllowed - 1;
						if (LevelData.GameState.SecondsAllowed < 1)
						{
							this.EndGame();
							return false;
						}
						break;
				} // switch
				RenderEngine.PrintScore();
			} // if TITSHOW == RUNS
			else // No Game is running, but user could be !
			{// Really required, because you could be up for > 30 minutes in the menu and ELO & Stats would display you as IN_GAME
				// PresenceCnt is not reset when a game ends, so after a long game the first idle
				// tick can already pass 180 and set the player back online at once.
				PresenceCnt++;
				if (PresenceCnt > 180)// 30 minutes - well - > 3 minutes now if not playing OR IN_MENU
				{
					PresenceCnt = 0;
					LevelData.GameState.ScoreBoard.UpdatePresence(LevelData.GameState.CurrentPlayer().ScoreRecord, WebGameFrame.WGFPresenceStates.Online, true);
				}
			}
			return true;
		} // public bool OnTimer()

		#endregion
		#region MP-specific

		/// <summary>
		/// Host only: sends every player's score in Player order. Guests copy the scores by
		/// position, so both sides depend on the order PlayerInfo last published.
		/// </summary>
		private void SendScoreUpdate(byte SendTo)
		{//MP
			if (this.MPData == null || !MPData.isHost) return;
			MPTelegram tele = new MPTelegram(this.MPData.VisitorID);
			tele.TelegramType = TelegramTypes.ScoreUpdate;
			tele.DestinationID = SendTo;
			tele.Body = new MPScoreUpdate();
			((MPScoreUpdate)(tele.Body)).NumPlayers = (byte)LevelData.GameState.mPlayers;
			((MPScoreUpdate)(tele.Body)).Score = new long[LevelData.GameState.mPlayers];
			for (int j=0;j<LevelData.GameState.mPlayers;j++) ((MPScoreUpdate)(tele.Body)).Score[j]=LevelData.GameState.Player[j].ScoreRecord.Score;
			this.MPData.Add2OutQues(tele);
			return;
		}
		/// <summary>
		/// Host only: sends ID, alive flag, score and name for each player. A guest rebuilds its
		/// whole Player array from this and finds its own slot by its visitor ID.
		/// </summary>
		private void SendPlayerInfo(byte SendTo)
		{//MP
			if (this.MPData == null || !MPData.isHost) return;
			MPTelegram tele = new MPTelegram(this.MPData.VisitorID);
			tele.TelegramType = TelegramTypes.PlayerInfo;
			tele.DestinationID = SendTo;
			tele.Body = new MPPlayersInfo();
			((MPPlayersInfo)(tele.Body)).NumPlayers = (byte)LevelData.GameState.mPlayers;
			((MPPlayersInfo)(tele.Body)).Player = new MPPlayerInfo[LevelData.GameState.mPlayers];
			for (int j=0;j<LevelData.GameState.mPlayers;j++)
			{
				((MPPlayersInfo)(tele.Body)).Player[j] = new MPPlayerInfo();
				((MPPlayersInfo)(tele.Body)).Player[j].ID = LevelData.GameState.Player[j].ID;
				((MPPlayersInfo)(tele.Body)).Player[j].isAlive = LevelData.GameState.Player[j].isAlive;
				((MPPlayersInfo)(tele.Body)).Player[j].Score = LevelData.GameState.Player[j].ScoreRecord.Score;
				((MPPlayersInfo)(tele.Body)).Player[j].Name = LevelData.GameState.Player[j].ScoreRecord.PlayerName;
			}
			this.MPData.Add2OutQues(tele);
		}

		/// <summary>
		/// Host only: sends the full board and the round settings; a guest rebuilds its board from
		/// this in the LevelLayout case.
		/// </summary>
		public void SendTilesToPlayer(byte SendTo)
		{//MP
			if (this.MPData == null || !MPData.isHost) return;
			MPTelegram tele = new MPTelegram(this.MPData.VisitorID);
			tele.DestinationID = SendTo; // isHost must be true
			tele.Body = new MPTilesInfo();
			((MPTilesInfo)(tele.Body)).Tiles = new byte[LevelData.GameState.Tiles.Length];
			((MPTilesInfo)(tele.Body)).Tiles.Initialize();
			// CurrentLevel is sent as a byte, so levels above 255 wrap.
			for (int j=0;j<LevelData.GameState.Tiles.Length;j++) ((MPTilesInfo)(tele.Body)).Tiles[j]=LevelData.GameState.Tiles[j];
			((MPTilesInfo)(tele.Body)).CurrentLevel = (byte)LevelData.GameState.CurrentLevel;
			((MPTilesInfo)(tele.Body)).SecondsAllowed = LevelData.GameState.SecondsAllowed;
			((MPTilesInfo)(tele.Body)).LayoutX = LevelData.GameState.LayoutX;
			((MPTilesInfo)(tele.Body)).LayoutY = LevelData.GameState.LayoutY;
			tele.TelegramType = TelegramTypes.LevelLayout;
			this.MPData.Add2OutQues(tele);
		}

		/// <summary>
		/// Host only: sends, per tile, the marked and selected flags and the stone number, plus the
		/// remaining time. Stone numbers above 255 are sent as 0.
		/// </summary>
		public void SendSyncTelegram(byte SendTo)
		{
			if (this.MPData == null || !MPData.isHost) return;
			MPTelegram tele = new MPTelegram(this.MPData.VisitorID);
			tele.DestinationID = SendTo;
			tele.Body = new MPSyncTelegram();
			int l = LevelData.currentTileSet.Length;
			((MPSyncTelegram)(tele.Body)).SecondsAllowed = LevelData.GameState.SecondsAllowed;
			((MPSyncTelegram)(tele.Body)).Marked = new bool[l];
			((MPSyncTelegram)(tele.Body)).Selected = new bool[l];
			((MPSyncTelegram)(tele.Body)).StoneNr = new byte[l];
			for (int j=0;j<l;j++)
			{
				((MPSyncTelegram)(tele.Body)).Marked[j] = LevelData.currentTileSet[j].isMarked;
				((MPSyncTelegram)(tele.Body)).Selected[j] = LevelData.currentTileSet[j].isSelected;
				int filt = LevelData.currentTileSet[j].StoneNr;
				if (filt > 255)
					filt = 0;
				((MPSyncTelegram)(tele.Body)).StoneNr[j] = (byte)filt;
			}
			tele.TelegramType = TelegramTypes.Sync;
			this.MPData.Add2OutQues(tele);
		}

		/// <summary>
		/// Empties the incoming queue one telegram at a time. Only the dequeue is locked, and each
		/// telegram is then handled outside the lock. The first Count test is unlocked, so the
		/// locked re-check stops the loop when the queue was emptied in the meantime.
		/// </summary>
		public void OnMPEvents()
		{//MP
			if (this.MPData != null && this.MPData.InTelegramQue.Count != 0)
			{ // only proceed if there IS a chance there is a pending message to be read
				do
				{ // even if there were multiple messages pending, handle them one after another without new call
					MPTelegram QueTele = null;

					lock (this.MPData.InTelegramQue)
						{
							if (this.MPData.InTelegramQue.Count == 0) break; // emptied by the network thread's event call
							QueTele = (MPTelegram) (this.MPData.InTelegramQue.Dequeue());
					}

					// -1 when the sender is not in the player list; only Select and Leave depend
					// on it.
					int MySender = this.GetIndexFromOID(QueTele.OriginatorID);

					// A waiting guest answers every telegram except StartGame and LevelLayout with
					// Waiting, which makes a running host send it StartGame and the board.
					if (LevelData.GameState.TITSHOW == GameStatusFlags.GAMEWAITING && QueTele.TelegramType != TelegramTypes.StartGame && QueTele.TelegramType != TelegramTypes.LevelLayout)
					{
						MPTelegram MPLocalToHostTele = new MPTelegram(this.MPData.VisitorID);
						MPLocalToHostTele.TelegramType = TelegramTypes.Waiting;
						this.MPData.Add2OutQues(MPLocalToHostTele);
					}

					switch (QueTele.TelegramType)
					{
						// Layouts without tiles or with a zero width or height are ignored.
						// Otherwise the board is rebuilt from the host's tiles and StonesLeft is
						// recounted: tiles [0,5,5,0,12] give 3.
						case TelegramTypes.LevelLayout:
							MPTilesInfo mpti_p = ((MPTilesInfo)(QueTele.Body));
							if (mpti_p == null || mpti_p.Tiles == null || mpti_p.LayoutX == 0 || mpti_p.LayoutY == 0) break;
							LevelData.GameState.TITSHOW = GameStatusFlags.GAMEPAUSED;
							string pName = (LevelData.GameState.CurrentPlayer().ScoreRecord.PlayerName);

							LevelData.GameState.JustStarted = false;
							LevelData.GameState.CurrentLevel = mpti_p.CurrentLevel;
							LevelData.GameState.SecondsAllowed = mpti_p.SecondsAllowed;

							LevelData.GameState.LayoutX = mpti_p.LayoutX;
							LevelData.GameState.LayoutY = mpti_p.LayoutY;
							LevelData.GameState.TilesField = mpti_p.Tiles.Length;
							LevelData.GameState.InitTileState(LevelData.GameState.TilesField);

							LevelData.GameState.StonesLeft = 0;
							for (int j=0;j<LevelData.GameState.TilesField;j++)
							{
								LevelData.GameState.Tiles[j] = mpti_p.Tiles[j];
								if (mpti_p.Tiles[j] > 0) LevelData.GameState.StonesLeft++;
							}
							LevelData.GameState.orgStonesLeft = LevelData.GameState.StonesLeft;
							LevelData.InitializeTileSetFromState();
							RenderEngine.RecalcStonesSizes(false); // Reorganises Screen from X nxy x n based on LayoutX & LayoutY and current screen size
							CleanPlayField();

							RenderEngine.PlaySound(SoundIDs.NEWROUND,0,0,0);

							// Like NextRound, the rebuilt board waits in GAMEMPSTART until it
							// changes to GAMERUNS.
							LevelData.GameState.TITSHOW = GameStatusFlags.GAMEMPSTART; //Must be set in RenderEngine.SpawnTile ;-/
							RenderEngine.InvalidateOwner();

						break;
						case TelegramTypes.PlayerInfo:
							MPPlayersInfo mpplay_p = ((MPPlayersInfo)(QueTele.Body));
							// The list is rejected when it holds fewer entries than NumPlayers. A
							// null entry still gets a fresh player without ID or name.
							if (mpplay_p == null || mpplay_p.Player == null || mpplay_p.Player.Length < mpplay_p.NumPlayers) break;
							PJPlayer[] tpjp = new PJPlayer[mpplay_p.NumPlayers];
							for(int k=0;k<mpplay_p.NumPlayers;k++)
							{
								tpjp[k] = new PJPlayer();
								if (mpplay_p.Player[k] == null) continue;
								tpjp[k].ID = mpplay_p.Player[k].ID;
								// chalwer becomes the index of this instance's own player, which
								// the key handlers and hints use.
								if (this.MPData.VisitorID == mpplay_p.Player[k].ID) LevelData.GameState.chalwer = k;
								tpjp[k].isAlive = mpplay_p.Player[k].isAlive;
								tpjp[k].ScoreRecord.SessionGUID = "";
								tpjp[k].Init(4,
											JCh.CStr(LevelData.GameState.CurrentMode), 
											String.Format("{0} ({1}x{2})", JCh.CStr(LevelData.GameDefaults.SkillLevel), LevelData.GameState.LayoutX, LevelData.GameState.LayoutY),
											JCHelpers.GetMyVersion(),
											"0");
								tpjp[k].ScoreRecord.PlayerName = mpplay_p.Player[k].Name;
								tpjp[k].ScoreRecord.Score = mpplay_p.Player[k].Score;
							}
							LevelData.GameState.Player = new PJPlayer[tpjp.Length];
							tpjp.CopyTo(LevelData.GameState.Player,0);
							LevelData.GameState.mPlayers = mpplay_p.NumPlayers;
						break;
						case TelegramTypes.ScoreUpdate:
							MPScoreUpdate mpsu_p = ((MPScoreUpdate)(QueTele.Body));
							// Copies as many scores as both sides have, by position.
							for (int k=0;k<LevelData.GameState.mPlayers && k<mpsu_p.Score.Length;k++) LevelData.GameState.Player[k].ScoreRecord.Score = mpsu_p.Score[k];
						break;
						case TelegramTypes.Move:
							MPMoveInfo mpmove_p = ((MPMoveInfo)(QueTele.Body));
							PJTiles TappedTile = null;
							switch ((MoveTypes)mpmove_p.MoveType)
							{
								// Mark moves the shared cursor to the sender's cell and marks it
								// with the sent direction.
								case MoveTypes.Mark:
									TappedTile = LevelData.GetTile(this.gKeyX,this.gKeyY);
									if (TappedTile!=null) TappedTile.Unmark();
									this.gKeyX = mpmove_p.PosX;
									this.gKeyY = mpmove_p.PosY;
									TappedTile = LevelData.GetTile(mpmove_p.PosX, mpmove_p.PosY);
									if (TappedTile!=null)
									{
										TappedTile.Mark((AnimDirections)mpmove_p.MoveDirection);
									}
								break;
								case MoveTypes.Unmark:
									TappedTile = LevelData.GetTile(mpmove_p.PosX, mpmove_p.PosY);
									if (TappedTile!=null) TappedTile.Unmark();
								break;
								case MoveTypes.Select:
									// The remote click is replayed locally: ShowBigStone with how
									// 1 records the cell, then OnLeftMouseButton with how 9 (bit 1
									// for tile indices, bit 8 for no re-send) runs the pair logic
									// for the sender's slot.
									this.ShowBigStone(mpmove_p.PosX, mpmove_p.PosY, 1, MySender); // wheel = yes: don't rewrite last known position!
									this.OnLeftMouseButton(mpmove_p.PosX,mpmove_p.PosY,9,MySender); // x.0 = no auto marker
								break;
								case MoveTypes.Flash:
									this.XX1 = mpmove_p.PosX;
									this.YY1 = mpmove_p.PosY;
									TappedTile = LevelData.GetTile(this.XX1,this.YY1);
									if (TappedTile!=null) TappedTile.Flash();
								break;
								case MoveTypes.Create:
									// The cell is dropped unless its column fits the layout and
									// its index fits both the tile state and the tile set.
									if (mpmove_p.PosX >= LevelData.GameState.LayoutX) break;
									int ind1 = mpmove_p.PosY * LevelData.GameState.LayoutX + mpmove_p.PosX;
									if (ind1 >= LevelData.GameState.Tiles.Length || ind1 >= LevelData.currentTileSet.Length) break;
									this.XX1 = mpmove_p.PosX;
									this.YY1 = mpmove_p.PosY;
									if (LevelData.currentTileSet[ind1].StoneNr == 0) LevelData.GameState.StonesLeft++; // not when the host's own Create comes back
									LevelData.GameState.Tiles[ind1] = mpmove_p.MoveDirection;
									LevelData.currentTileSet[ind1].Create(mpmove_p.MoveDirection,this.XX1, this.YY1, 0);
									RenderEngine.SpawnTile(ind1);
									int catchSelected = 0;
									if (LevelData.SetStoneBoundaries(1,out catchSelected))
									{
										RenderEngine.RecalcStonesSizes(true);
									}
								break;
							}
						break; // move section
						case TelegramTypes.Leave:
							// A player only leaves the list of live players; its slot is kept. The
							// host republishes the player list and the live count.
							if (MySender >= 0)
							{
								LevelData.GameState.Player[MySender].isAlive = false;
								if (this.MPData.isHost)
								{
									this.MPData.Lobby.MPUpdateWebSession(LevelData.GameState.GetAlives(), true);
									this.SendPlayerInfo(0);
								}
							}
						break;
						case TelegramTypes.SyncMe:
							// Answered only by the host, because SendSyncTelegram returns at once
							// elsewhere.
							this.SendSyncTelegram(QueTele.OriginatorID);
						break;
						case TelegramTypes.Sync:
							MPSyncTelegram stele = ((MPSyncTelegram)(QueTele.Body));
							bool checkIt = false;
							// The host's remaining time replaces the local one.
							LevelData.GameState.SecondsAllowed = stele.SecondsAllowed;
							for(int j=0;j<LevelData.currentTileSet.Length;j++)
							{
								if (stele.Marked.Length > j)
								{
									// Mark and Select run only when a flag switches on; otherwise
									// the flag is copied as it is.
									if (stele.Marked[j] && !LevelData.currentTileSet[j].isMarked)
									{
										LevelData.currentTileSet[j].Mark(AnimDirections.RIGHT);
									}
									else LevelData.currentTileSet[j].isMarked = stele.Marked[j];
								}
								if (stele.Selected.Length > j)
								{
									if (stele.Selected[j] && !LevelData.currentTileSet[j].isSelected)
									{
										LevelData.currentTileSet[j].Select();
									}
									else LevelData.currentTileSet[j].isSelected = stele.Selected[j];
								}
								if (stele.StoneNr.Length > j)
								{
									// A stone that is gone on the host is deleted locally when its
									// number is 1 to 999, and a cell empty here but filled on the
									// host is created with the host's stone kind.
									if (stele.StoneNr[j] == 0 && LevelData.currentTileSet[j].StoneNr > 0 && LevelData.currentTileSet[j].StoneNr < 1000)
									{
										LevelData.currentTileSet[j].Delete(AnimDirections.IMPLODE);
										LevelData.GameState.StonesLeft--;
									}
									else if (LevelData.currentTileSet[j].StoneNr == 0 && stele.StoneNr[j] > 0)
									{
										byte stonetype = stele.StoneNr[j];
										LevelData.GameState.Tiles[j] = stonetype;
										LevelData.currentTileSet[j].Create(stonetype,(j % LevelData.GameState.LayoutX),(j / LevelData.GameState.LayoutX),0);
										RenderEngine.SpawnTile(j); // Will set abs. stones
										LevelData.GameState.StonesLeft++;
										checkIt = true;
									}
								}
							}
							int catchIt = 0;
							// Bounds are recomputed only when a stone was created.
							if (checkIt && LevelData.SetStoneBoundaries(1,out catchIt))
							{
								RenderEngine.RecalcStonesSizes(true);
							}
						break;
						case TelegramTypes.Join:
						{
							// A joiner is told to start, added to the end of the Player array
							// (grown by one through Redim) with its lobby name and ID, and then
							// the player list is published and the board sent to the joiner.
							byte NewVisitorOID = QueTele.OriginatorID;

							// Let me in
							MPTelegram OutTele = new MPTelegram(this.MPData.VisitorID);
							OutTele.TelegramType = TelegramTypes.StartGame;
							OutTele.IsEvent = true;
							OutTele.DestinationID = NewVisitorOID;
							this.MPData.Add2OutQues(OutTele);

							// Now inform all the rest of wonders with the state of the party
							LevelData.GameState.Player = Redim(LevelData.GameState.Player,LevelData.GameState.mPlayers + 1);
							int az = LevelData.GameState.mPlayers;
							LevelData.GameState.Player[az] = new PJPlayer();
							LevelData.GameState.Player[az].ScoreRecord.SessionGUID = "";
							LevelData.GameState.Player[az].Init(4,
								JCh.CStr(LevelData.GameState.CurrentMode),
								String.Format("{0} ({1}x{2})",JCh.CStr(LevelData.GameDefaults.SkillLevel), LevelData.GameState.LayoutX, LevelData.GameState.LayoutY),
								JCHelpers.GetMyVersion(),
								"0");
							// The joiner is looked up in Visitors by the sender ID of the
							// telegram.
							MPPlayers mPlayer = (MPPlayers)this.MPData.Visitors[NewVisitorOID];
							LevelData.GameState.Player[az].ScoreRecord.PlayerName = mPlayer.VisitorName;
							LevelData.GameState.Player[az].ID = NewVisitorOID;
							LevelData.GameState.Player[az].isAlive = true;
							LevelData.GameState.mPlayers += 1;
							this.MPData.Lobby.MPUpdateWebSession(LevelData.GameState.GetAlives(),true);
							this.SendPlayerInfo(0);
							this.SendTilesToPlayer(NewVisitorOID);
						}
						break;
						case TelegramTypes.Waiting:
							// Only a running host answers a Waiting guest, with StartGame and the
							// current board.
							if (this.MPData.isHost && LevelData.GameState.TITSHOW == GameStatusFlags.GAMERUNS)
							{
								MPTelegram MPLocalFromPlayer = new MPTelegram(this.MPData.VisitorID);
								MPLocalFromPlayer.TelegramType = TelegramTypes.StartGame;
								MPLocalFromPlayer.DestinationID = QueTele.OriginatorID;
								MPLocalFromPlayer.IsEvent = true;
								this.MPData.Add2OutQues(MPLocalFromPlayer);
								// sync him back!
								SendTilesToPlayer(QueTele.OriginatorID);
							}
						break;
					}
				} while (MPData.InTelegramQue.Count > 0);
			} // if NOT EMPTY - if a queued telegram event is found.
		}
		#endregion

		#region properties

		/// <summary>
		/// Stores 1 for true and 0 for false in the defaults and returns the value it was given.
		/// </summary>
		public bool ToggleCmdBar(bool how)
		{
			if (how) LevelData.GameDefaults.ShowToolbars = 1;
			else LevelData.GameDefaults.ShowToolbars = 0;
			
			return how;
		}

		/// <summary>
		/// Reads and writes the same defaults value without any range check.
		/// </summary>
		public int CmdBar
		{
			get { return LevelData.GameDefaults.ShowToolbars; }
			set { LevelData.GameDefaults.ShowToolbars = value; }
		}

		#endregion
	} // public class PJGame
} //namespace WelvaLio
