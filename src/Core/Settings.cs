/*
 * Keeps the program's settings in one shared Settings object, stored as XML in a file named after
 * the executable with a .cfg suffix. Load fills Current from that file, or falls back to defaults
 * through Reset when the file is missing or cannot be read. Save writes Current back to the same
 * path.
 */
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using System.Windows.Forms;
using System;

namespace SollaLin.Core
{
    [Serializable]
    public class Settings
    {
        static readonly XmlSerializer m_Xml = new XmlSerializer(typeof(Settings));

        /// <summary>
        /// These are the defaults Reset uses when no usable file exists.
        /// </summary>
        Settings()
        {
            G_Width = 1024;
            G_Height = 768;
            G_Fullscreen = true;
            G_AntiAlias = 0;
            G_FPS = 100;
            G_VSync = false;
            M_DebugOutput = true;
        }

        /// <summary>
        /// Null until Load or Reset has run.
        /// </summary>
        public static Settings Current { get; private set; }

        public static void Reset()
        {
            Current = new Settings();
            Log.Message("Config file resetted");
        }
        
        public static void Load()
        {
            string file = Application.ExecutablePath + ".cfg";
            if (File.Exists(file))
            {
                // The Delete share flag lets the catch below remove the file while this stream
                // still has it open.
                using (FileStream s = new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.Read | FileShare.Delete))
                {
                    try
                    {
                        // DTD processing is refused and no resolver is set, so the reader fetches
                        // no external content.
                        using (XmlReader reader = XmlReader.Create(s, new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null }))
                            Current = (Settings)m_Xml.Deserialize(reader);
                        Log.Message("Config loaded from " + Path.GetFileName(file));
                    }
                    catch (Exception e)
                    {
                        Log.Warning("Could not load config file: " + e.Message);
                        // A file that fails to parse is removed, so the next Load starts from
                        // defaults; nothing is written until Save.
                        File.Delete(file);
                        Reset();
                    }
                }
            }
            else
            {
                Log.Warning("No config file found");
                Reset();
            }
        }

        public static void Save()
        {
            string file = Application.ExecutablePath + ".cfg";
            // Create overwrites any existing file.
            using (FileStream s = new FileStream(file, FileMode.Create, FileAccess.Write))
            {
                m_Xml.Serialize(s, Current);
                s.Flush();
            }
            Log.Message("Config saved to " + Path.GetFileName(file));
        }

        public int G_Width { get; set; }

        public int G_Height { get; set; }

        public bool G_Fullscreen { get; set; }

        public int G_AntiAlias { get; set; } // {0,2,4,8,16,32,...}

        public int G_FPS { get; set; } // target FPS

        public bool G_VSync { get; set; } // VSync on/off

        public bool M_DebugOutput { get; set; } // Display Debug overlay
    }
}
