/*
 * Appends messages as lines to a text file, opening and closing it on every call; logging stays
 * off, with a fixed default path, until a caller sets IsEnabled and FilePath.
 */
using System.IO;

namespace swBackOfficeTask
{
	internal class clsLogger
	{
		private bool m_isEnabled;
		private string m_filePath;

		public bool Log(string inMessage)
		{
			try
			{
				if (m_isEnabled)
				{
					StreamWriter outFile = new StreamWriter(m_filePath, true);
					try
					{
						outFile.WriteLine(inMessage);
					}
					finally
					{
						outFile.Close();
					}
				}
				// Also true when disabled, since nothing was attempted; any exception while
				// opening or writing gives false.
				return true; // Log was sucessful
			}
			catch
			{
			}
			return false; // Log failed
		}

		public string FilePath
		{
			get
			{
				return m_filePath;
			}
			set
			{
				m_filePath = value;
			}
		}

		public bool IsEnabled
		{
			get
			{
				return m_isEnabled;
			}
			set
			{
				m_isEnabled = value;
			}
		}

		private void Class_Initialize_Renamed()
		{
			m_isEnabled = false;
			m_filePath = "c:\\temp\\swbodebug.log";
		}
		public clsLogger()
		{
			Class_Initialize_Renamed();
		}
	}
}
