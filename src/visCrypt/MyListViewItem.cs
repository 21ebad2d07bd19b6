/*
 * List view row that also carries a file's folder path and size; the short constructor sets them
 * to empty and zero.
 */
using System.Windows.Forms;

namespace visCrypt
{
    public class MyListViewItem : ListViewItem
    {
		public string sPath;
		public long iSize;

		public MyListViewItem(string[] aString, long iFileSize, string sPath) : base(aString)
		{
			iSize = iFileSize;
			this.sPath = sPath;
		}

		public MyListViewItem(string[] aString) : base(aString)
		{
			iSize = 0;
            sPath = "";
        }

    }
}
