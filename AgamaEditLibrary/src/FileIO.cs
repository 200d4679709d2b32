/*
 * Writes a string to a file as one text line and reads a whole text file back. Both methods catch
 * every exception, so a failure shows only as a returned 0 or an empty string.
 */
using System;
using System.IO;
using System.Windows.Forms;

namespace NorriZo
{
	/// <summary>
	/// Summary description for FileIO.
	/// </summary>
	public class FileIO
	{
		//
		// Write a text file
		//
		public static int WriteToTextFile(string sFile, string sText)
		{
			int iRet = 0;

			try
			{
				using (StreamWriter fileout = new StreamWriter(sFile))
				{
					fileout.WriteLine(sText);
				}
				// The length is read after the using block has closed the writer, so it counts the
				// flushed bytes, including the line ending that WriteLine adds.
				FileInfo finfo = new FileInfo(sFile);
				iRet = (int)finfo.Length;
			}
			catch (Exception)
			{
			}
			return iRet;
		}

		//
		// Read a text file
		//
		public static string ReadFromTextFile(string sFile)
		{
			string sRet = "";
			try
			{
				using (StreamReader filein = new StreamReader(sFile))
				{
					sRet = filein.ReadToEnd();
				}
			}
			catch (Exception)
			{
			}

			return sRet;
		}

	}
}
