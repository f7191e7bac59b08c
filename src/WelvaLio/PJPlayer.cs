/*
 * Holds a player's counters for one game next to a persistent score record, and describes a named
 * tile set; both classes turn their state into a string through IxroRia.JCh.Serialize in
 * ToString.
 */
using System.IO;
using System.Xml.Serialization;

using System.Net.Sockets;

namespace WelvaLio
{
	/// <summary>
	/// Holds a player's game state and score record.
	/// </summary>
	[XmlRootAttribute("PJPlayer", Namespace="http://www.game.example/PJGamePlayer", IsNullable=true)]
	public class PJPlayer
	{
		public int helps;
		public int pstones;			// used to count the stones that a player has altogether
		public byte ID;
        public bool isAlive = true;

		public PJPlayer()
		{
			// The score record is created here so that Init and any serializer can count on it not
			// being null.
			this.ScoreRecord = new IxroRia.JCScoresRecord();
		}

		/// <summary>
		/// Clears the stone count and the score for a new game, sets the help count, and copies the
		/// current player name into xtra5. The name must be set before this call.
		/// </summary>
		public void Init(int ihelps, string xtra1, string xtra2, string xtra3, string xtra4)
		{
			this.pstones = 0;
			this.helps = ihelps;

			this.ScoreRecord.xtra1 = xtra1;
			this.ScoreRecord.xtra2 = xtra2;
			this.ScoreRecord.xtra3 = xtra3;
			this.ScoreRecord.xtra4 = xtra4;
			this.ScoreRecord.xtra5 = this.ScoreRecord.PlayerName;
			this.ScoreRecord.Score = 0;
			this.ScoreRecord.SessionGUID = "";
		}

		public IxroRia.JCScoresRecord ScoreRecord;

		public override string ToString()
		{
			return IxroRia.JCh.Serialize(this);
		}
	}

	/// <summary>
	/// Game wide constants.
	/// </summary>
	public class Const
	{
		public const string GUID_GAME = "{6B7AB1CC-B356-44C8-BF4B-CE1C7C8B2C2E}";
	}

	public class TileSetNames
	{
		public string TileSetName;
		public string Path;
		public long ID;
		public string LastUpdate;
 
		/// <summary>
		/// XmlSerializer needs this parameterless constructor; strings start empty rather than
		/// null.
		/// </summary>
		public TileSetNames()
		{
			this.Path = "";
			this.TileSetName = "";
			this.LastUpdate = "";

		}

		public TileSetNames(string SetName, long ID, string pPath, string Update)
		{
			this.Path = pPath;
			this.TileSetName = SetName;
			this.ID = ID;
			this.LastUpdate = Update;
		}
        
		public override string ToString()
		{
			return IxroRia.JCh.Serialize(this);
		}

		/// <summary>
		/// This overload takes TileSetNames and does not override object.Equals; LastUpdate is not
		/// compared.
		/// </summary>
		public bool Equals(TileSetNames second)
		{
			if(this.ID == second.ID && this.Path == second.Path && this.TileSetName == second.TileSetName)
				return true;
			else
				return false;
		}
	}
}
