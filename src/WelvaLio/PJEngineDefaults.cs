/*
 * Holds the user's last engine settings and persists them to a defaults file in a given folder.
 * The path constructor tries to load that file, and Save writes the object's serialized text. Load
 * fills the existing instance through JCHelpers.DeSerialize, which matches XML element names to
 * these public fields.
 */
using System;
using System.IO;
using System.Xml;
using System.Drawing;
using System.Media;
using System.Windows.Forms;
using System.Xml.Serialization;

using IxroRia;



namespace WelvaLio
{
    [XmlRootAttribute("PJEngineDefaults", Namespace="http://www.Pocket-Lorvivia.com/PJRGDIP", IsNullable = true)]
    public class PJEngineDefaults
    {
        /// <summary>
        /// Object used to Save/Load default settings
        /// used mainly to store the last user defined settings
        /// </summary>
        public bool SoundOn;
        public bool ShowBackPic;
        public bool ShowFPS;
        public bool NighVisionOn;
        public bool LightsOn;
        public bool IsFullScreen;
        /// <summary>
        /// Fields with initializers keep these values when a load fails, because SetDefaults
        /// assigns only two fields.
        /// </summary>
        public bool FastStones=true;
        public float FloatSpeed=10.0f;
        public float GameSpeed=15.0f;
		
        public System.Drawing.Color BackColor=System.Drawing.Color.FromArgb(5,27,70);
        [NonSerialized]
        protected string SettingsPath = "";
        public PJEngineDefaults()
        {
            SetDefaults();
        }
        /// <summary>
        /// Loads from the given folder; if the file is missing or unreadable, SetDefaults runs over
        /// whatever Load left.
        /// </summary>
        public PJEngineDefaults(string tSettingsPath)
        {
            SettingsPath = tSettingsPath;
            if (!Load())
            {
                SetDefaults();
            }
        }
        public void SetDefaults()
        {
            SoundOn = true;
            ShowBackPic = true;

        }
        public override string ToString()
        {
            // Returns the text from JCh.Serialize, which Save writes to the file.
            return JCh.Serialize(this);
        }
        public bool Save()
        {

            bool rv = true;
            try
            {
                // FileMode.Create truncates any existing file, and the StreamWriter below disposes
                // this stream along with itself.
                FileStream fs = new FileStream(SettingsPath + @"\PJRD3D.defaults", FileMode.Create, FileAccess.Write);
                using (StreamWriter sw = new StreamWriter(fs))
                {
                    // StreamWriter.Write(object) writes the object's ToString result, so the file
                    // holds the serialized form.
                    sw.Write(this);
                }

            }
            catch (Exception)
            {
                rv = false;
            }
            return rv;
        }
  
        public bool Load()
        {
            bool rv = true;
            FileStream fs = null;
            try
            {

                FileInfo fi = new FileInfo(SettingsPath + @"\PJRD3D.defaults");
                if (fi.Exists)
                {
                    fs = fi.OpenRead();
                    using (XmlTextReader reader = new XmlTextReader(fs))
                    {
                        // With no resolver, external entities or DTDs referenced by the file are
                        // not fetched.
                        reader.XmlResolver = null;
                        JCHelpers.DeSerialize(reader, this);
                    }
                }
                else
                {   // no file, take defaults
                    // A missing file counts as a failed load, so the path constructor applies
                    // defaults.
                    rv = false;
                }
            }
            catch (Exception e)
            {
                string temp = e.Message;
                rv = false;
            }
            finally
            {
                if (fs != null)
                {
                    // Closing in finally releases the file even when opening the reader or
                    // deserializing throws.
                    fs.Close();
                }
            }
            return rv;
        }


    }

}
