using System;
using System.IO;

namespace installZENDADOR
{
	/// <summary>
	/// Reads an .ini file
	/// </summary>
	public class iniReader
	{
		const int MAX_ENTRY =32768;
		private string m_Filename;
		private string m_Section;

		/// <summary>
		/// Constructor with the filename as parameter
		/// </summary>
		/// <param name="file"></param>
		public iniReader(string file)
		{
			Filename = file;
		}

		/// <summary>
		/// Gets or Sets Filename
		/// </summary>
		public string Filename
		{
			get{return m_Filename;}
			set{m_Filename=value;}
		}


        /// <summary>
        /// Returns the text after the last line in the file that starts with prefix, with every
        /// occurrence of prefix removed from it, or "259" when the file is missing, unreadable or
        /// has no such line.
        /// </summary>
        internal string getResult(string prefix)
        {
            string value = "259";
            try
            {
                if (File.Exists(Filename))
                {
                    //now start reading the file
                    using (StreamReader reader = new StreamReader(Filename))
                    {
                        string line;
                        while ((line=reader.ReadLine()) != null)
                        {
                            // Plain prefix match, so a later matching line overrides an earlier
                            // one.
                            if (line.StartsWith(prefix))
                            {
                                value = line.Replace(prefix, "");
                            }
                        }
                    }
                }
            }
            catch
            {
            }
            return value;
            

        }
    }
}
