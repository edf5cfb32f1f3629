/*
 * Loads localized UI text from one XML file and serves it by position. Constructing a CLanguage
 * stores it as the shared Instance, which the rest of the game reads, and immediately loads the
 * requested language. Load can be called again later to switch language. It rebuilds the entry
 * list from scratch, and GetString then returns entries by list index.
 */
using System.Collections.Generic;
using System.Xml;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace DALRIREN.Core
{
    public class CLanguage
    {
        public enum Language
        {
            English = 0,
            French,
            German,
            Spanish,
            Japanese
        }

        /// <summary>
        /// Set by the constructor, so it always refers to the most recently constructed CLanguage.
        /// </summary>
        private static CLanguage m_Instance;
        public static CLanguage Instance
        {
            get
            {
                return m_Instance;
            }
        }

        private List<CEntry> m_Entries = new List<CEntry>();

        public CLanguage( Language language )
        {
            m_Instance = this;
            Load( language );
        }

        public void Load( Language language )
        {
            // Clearing first lets Load be called again to switch language without keeping entries
            // from the earlier load.
            m_Entries.Clear();
            XmlDocument document = new XmlDocument();
            document.Load( @"Content/Language/Language-PC.xml" );
            XmlElement root = document.DocumentElement;
            XmlNodeList nodes = root.GetElementsByTagName( "Entry" );
            foreach ( XmlNode node in nodes )
            {
                XmlElement element = ( XmlElement )node;
                CEntry entry = new CEntry();
                // If an Entry has no ID attribute, GetAttribute yields an empty string and
                // int.Parse throws, which aborts the whole load.
                entry.ID = int.Parse( element.GetAttribute( "ID" ) );
                // Every Entry holds one attribute per language, and only the column for the chosen
                // language is copied into Text.
                switch ( language )
                {
                    case Language.English:
                        entry.Text = element.GetAttribute( "English" );
                        break;
                    case Language.French:
                        entry.Text = element.GetAttribute( "French" );
                        break;
                    case Language.German:
                        entry.Text = element.GetAttribute( "German" );
                        break;
                    case Language.Spanish:
                        entry.Text = element.GetAttribute( "Spanish" );
                        break;
                    case Language.Japanese:
                        entry.Text = element.GetAttribute( "Japanese" );
                        break;
                }
                m_Entries.Add( entry );
            }
        }

        internal string GetString( int index )
        {
            // Lookup is by position in document order, not by the parsed ID; any index outside
            // 0..Count-1 returns the fixed fallback message instead of throwing.
            if ( index < 0 || index > m_Entries.Count - 1 )
            {
                return "Text database error, oops!";
            }
            return m_Entries[ index ].Text;
        }
    }
}
