/*
 * Keeps the display languages and the sound languages a device may use, each with a version
 * string, and converts them to and from a '#'-delimited UTF-8 record. readObject reads four
 * tokens: language version, sound version, language list, sound list. writeObject writes them in
 * the same order, with each list flattened to '^'-separated values. Both lists start with a single
 * English entry, and both versions start as "0".
 */
using System;
using System.Text;
using com.renvavo.util;

namespace com.renvavo.amaze.engine
{
    public class RegionalSettings : Serializable
    {
        private AmazeDataObject supportedLanguages;
        private String languageVersion;
        private AmazeDataObject supportedSoundLanguages;
        private String soundVersion;

        public RegionalSettings()
        {
            // The language value holds two '^'-joined parts, the same shape parseLanguages stores.
            this.supportedLanguages = new AmazeDataObject("English", "English^ascii");
            this.supportedSoundLanguages = new AmazeDataObject("English", "ascii");
            this.soundVersion = "0";
            this.languageVersion = "0";
        }

        public bool isRegionalSettingsInitialized()
        {
            // The constructor defaults already make this true. It turns false only after a parse
            // leaves one of the lists empty.
            if ((this.supportedSoundLanguages.Length() > 0) && (supportedLanguages.Length() > 0))
            {
                return true;
            }
            return false;
        }

        public override void readObject(byte[] o)
        {
            LLPTokenizer tokenizer = new LLPTokenizer(o);

            // The token order here must match the field order writeObject emits after its leading
            // '#'.
            this.setLanguageVersion(tokenizer.nextString());
            this.setSoundVersion(tokenizer.nextString());

            parseLanguages(tokenizer.nextString());
            parseSounds(tokenizer.nextString());
        }

        public override byte[] writeObject()
        {
            StringBuilder o = new StringBuilder();
            Encoding enc;
            byte[] buffer = null;

            // # country # lang # country desc # lang desc
            // (for RegionalSettingsQuery, less countries and lang descriptions)
            o.Append("#");
            o.Append(getLanguageVersion()).Append("#");
            o.Append(getSoundVersion()).Append("#");
            o.Append(buildDoAsString(supportedLanguages)).Append("#");
            o.Append(buildDoAsString(supportedSoundLanguages)).Append("#");
            // Encode language description to "UTF8" Or as supported encoding 

            enc = Encoding.UTF8;
            // If encoding fails, the method returns null rather than a buffer, and no exception
            // reaches the caller.
            try
            {
                buffer = enc.GetBytes(o.ToString());
            }
            catch (Exception)
            {
                return null;
            }

            return buffer;
        }

        private string buildDoAsString(AmazeDataObject dbobj)
        {
            StringBuilder builder = new StringBuilder();

            // Each entry becomes its key, then '^', then its value's text, with '^' between
            // entries. A language value already contains a '^', so each language entry writes
            // three fields, which parseLanguages reads in steps of three. Example: the default
            // list gives "English^English^ascii".
            for (int i = 0; i < dbobj.Length(); i++)
            {
                builder.Append(dbobj.get(i).getString() + '^' + dbobj.get(i).getObject().ToString());
                if (i < dbobj.Length() - 1)
                {
                    builder.Append('^');
                }
            }

            return builder.ToString();
        }

        public String getLanguageVersion()
        {
            return languageVersion;
        }

        public void setLanguageVersion(String languageVersion)
        {
            this.languageVersion = languageVersion;
        }

        public String getSoundVersion()
        {
            return soundVersion;
        }

        public void setSoundVersion(String soundVersion)
        {
            this.soundVersion = soundVersion;
        }

        // Name[0]^Code[0]^Description[0]^Encoding[0]^Name[1]^Code[1]^Description[1]^Encoding[1]...
        public string[] parseLanguages(String languages)
        {
            if (languages == null)
            {
                return null;
            }

            // Line breaks count as field separators, so entries split over several lines parse the
            // same as '^'-joined ones.
            languages = languages.Replace('\n', '^');
            string[] langAsStringValues = com.renvavo.util.StringUtils.tokenizeStringByDelimeter(languages, '^');

            // The list is replaced, not merged with earlier entries.
            if (supportedLanguages.Length() > 0)
            {
                supportedLanguages.clear();
            }

            // Takes three tokens per entry: the name as the key, and the next two joined by '^' as
            // the value. Example: "English^English^ascii" gives one entry, English mapped to
            // "English^ascii". The raw tokens are returned.
            for (int i = langAsStringValues.Length, j = 0; j < i; j += 3)
            {
                supportedLanguages.add(new AmazeDataObject(langAsStringValues[j], langAsStringValues[j + 1] + "^" + langAsStringValues[j + 2]));
            }

            return langAsStringValues;
        }

        public AmazeDataObject getSupportedLanguages()
        {
            return supportedLanguages;
        }

        // Name[0]^Path[0]^Name[1]^Path[1]...  
        public string[] parseSounds(String sounds)
        {
            if (sounds == null)
            {
                return null;
            }

            sounds = sounds.Replace('\n', '^');
            string[] langAsStringValues = com.renvavo.util.StringUtils.tokenizeStringByDelimeter(sounds, '^');

            if (supportedSoundLanguages.Length() > 0)
            {
                supportedSoundLanguages.clear();
            }

            // Takes two tokens per entry, a name and a path. Example: "English^ascii" gives
            // English mapped to "ascii", the constructor default.
            for (int i = 0; i < langAsStringValues.Length; i += 2)
            {
                supportedSoundLanguages.add(new AmazeDataObject(langAsStringValues[i], langAsStringValues[i + 1]));
            }

            return langAsStringValues;
        }

        public AmazeDataObject getSupportedSounds()
        {
            return supportedSoundLanguages;
        }
    }
}
