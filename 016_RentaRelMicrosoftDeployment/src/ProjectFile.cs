/*
 * Loads a text project file, remembering its encoding and whether it began with a byte order mark,
 * keeps the whole content as one string and rewrites quoted field values inside it with regular
 * expressions. The constructor reads the file, UpdateField edits the in-memory string, and Save
 * overwrites the file using the same encoding and mark, so edits reach disk only after Save.
 */
using System;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;

namespace RentaRel.MicrosoftDeployment
{
    public class ProjectFile
    {
        private string _content;
        private string _path;
        private Encoding _fileEncoding;
        /// <summary>
        /// Set during loading and used by Save to decide whether to write the encoding's preamble.
        /// </summary>
        private Boolean _hasBOM;
        /// <summary>
        /// Detects the encoding by comparing the first bytes with known byte order marks, falling
        /// back to Encoding.Default, and rewinds the stream so the caller reads from the start.
        /// </summary>
        protected Encoding GetFileEncoding(FileStream fs)
        {
            Encoding encoding = Encoding.Default;
            byte[] allBytes = new byte[4 + 1];
            int numBytesToRead = 5;
            // Read first 5 bytes of file
            fs.Read(allBytes, 0, numBytesToRead);
            // Reset stream pointer to start of file
            fs.Seek(0, SeekOrigin.Begin);
            // Starts as true; only the fallback branch clears it.
            _hasBOM = true;
            if (allBytes[0] == 0xef &&
                 allBytes[1] == 0xbb &&
                 allBytes[2] == 0xbf)
            {
                encoding = Encoding.UTF8;
            }
            else if (allBytes[0] == 0xfe && allBytes[1] == 0xff)
            {
                encoding = Encoding.BigEndianUnicode;
            }
            else if (allBytes[0] == 0xff && allBytes[1] == 0xfe)
            {
                encoding = Encoding.Unicode;
            }
            else if (allBytes[0] == 0 && allBytes[1] == 0 && allBytes[2] == 0xfe && allBytes[3] == 0xff)
            {
                encoding = Encoding.UTF32;
            }
            else if (allBytes[0] == 0x2b && allBytes[1] == 0x2f && allBytes[2] == 0x76)
            {
                encoding = Encoding.UTF7;
            }
            else
            {
                _hasBOM = false;
            }
            return encoding;
        }

        /// <summary>
        /// Throws FileNotFoundException when the path does not exist; otherwise reads the whole
        /// file once and releases it before returning.
        /// </summary>
        public ProjectFile(string path)
        {
            _path = path;
            if (System.IO.File.Exists(_path))
            {
                using (FileStream fs = new FileStream(_path, FileMode.Open))
                {
                    _fileEncoding = GetFileEncoding(fs);
                    // The stream was rewound to offset 0, and the reader skips a leading preamble
                    // that matches its encoding, so _content holds only text.
                    StreamReader fileReader= new StreamReader(fs, _fileEncoding);
                    _content = fileReader.ReadToEnd();
                }
            }
            else
            {
                throw new System.IO.FileNotFoundException("The file could not be found.", _path);
            }
        }

        public void UpdateField(string category, string property, string value)
        {
            // Matches a quoted category name at a line end, then a brace, then (across lines) the
            // quoted property, an equals sign and a quoted value that starts with up to two digits
            // and a colon, such as "ProductVersion" = "8:1.0.0"; case is ignored.
            Regex propExp = new Regex($@"(?<category>\""{Regex.Escape(category)}\""){"(\r|\n)"}\s*\{{.*(?<property>\""{Regex.Escape(property)}\"")\s*=\s*\""\d{{0,2}}:[^{"(\r|\n)"}]*\""{"(\r|\n)"}", RegexOptions.IgnoreCase | RegexOptions.Singleline);
            Match propMatch = propExp.Match(_content);

            // A field that cannot be found is an error rather than being added.
            if (!propMatch.Success)
                throw new ApplicationException($"Could not update field '{property}' as it could not be found.");

            // The value is rewritten inside the matched text, and that text then replaces the
            // match in the whole content.
            string modifiedValue = UpdateValue(propMatch.Value, property, value);
            _content = propExp.Replace(_content, modifiedValue);
        }

        private static string UpdateValue(string match, string property, string newValue)
        {
            // Keeps the property name and the digits-and-colon prefix, replacing only what
            // follows: with "01.02.0003", "8:1.0.0" becomes "8:01.02.0003".
            Regex propValExp = new Regex($@"(?<Before>\s*\""{property}\""\s*=\s*\""\d{{0,2}}:)[^{Environment.NewLine}]*\""", RegexOptions.Multiline);
            return propValExp.Replace(match, $@"${{Before}}{newValue}""");
        }

        public void Save()
        {
            // FileMode.Create truncates an existing file, so the file is fully rewritten from
            // _content.
            using (FileStream fs = new FileStream(_path, FileMode.Create))
            {
                // We need to preseve any byte order marks
                if (_hasBOM)
                {
                    byte[] bom = _fileEncoding.GetPreamble();
                    if (bom.Length > 0)
                    {
                        // The preamble is written straight to the stream before any text, so
                        // it is the first thing in the file, and only here: the text's bytes
                        // carry none.
                        fs.Write(bom, 0, bom.Length);
                    }
                }
                byte[] text = _fileEncoding.GetBytes(_content);
                fs.Write(text, 0, text.Length);
                fs.Flush();
            }
        }


    }
}
