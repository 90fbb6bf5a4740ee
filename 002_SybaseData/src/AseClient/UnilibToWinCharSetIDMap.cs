/*
 * Converts a character set ID from one numbering into the Windows code page number stored beside
 * it, through a fixed table of ID pairs. GetWinIDfromUnilibID walks the table in order and returns
 * the code page of the first entry whose source ID matches. When no entry matches it throws
 * NotSupportedException, unlike a lookup that falls back to a default.
 */
using System;
namespace Sybase.Data.AseClient
{
	internal struct UnilibToWinCharSetIDMap
	{
		/// <summary>
		/// The source ID that GetWinIDfromUnilibID matches against. Entries such as -4 show that it
		/// can be negative.
		/// </summary>
		public int unilibID;
		public int winID;

		public UnilibToWinCharSetIDMap(int unilibID, int winID)
		{
			this.unilibID = unilibID;
			this.winID = winID;
		}

		/// <summary>
		/// Many source IDs share one target: 10 and 936 both give 936; 34, 950 and 47 give 950; and
		/// 9 and 32 both give 20866. Where a source ID appears more than once, only the earlier
		/// entry is ever returned, so order decides.
		/// </summary>
		static UnilibToWinCharSetIDMap[] UnilibID2WinIDMap = {
									new UnilibToWinCharSetIDMap( -4, 65001 ),   /* UTF-8 */
									new UnilibToWinCharSetIDMap(10, 936),       /* cp936 */
									new UnilibToWinCharSetIDMap(2, 850),        /* cp850 */
									new UnilibToWinCharSetIDMap(1252, 1252),    /* cp1252 */
									new UnilibToWinCharSetIDMap(1250, 1250),    /* cp1250 */
									new UnilibToWinCharSetIDMap(3, 437),        /* cp437 */
									new UnilibToWinCharSetIDMap(1, 28591),      /* iso88591 */
									new UnilibToWinCharSetIDMap(0, 20127),      /* usascii7 */
									new UnilibToWinCharSetIDMap(5, 10000),      /* macroman */
									new UnilibToWinCharSetIDMap(37, 37),        /* cp500 */
									new UnilibToWinCharSetIDMap(936, 936),      /* gbk */
									new UnilibToWinCharSetIDMap(34, 950),        /* cp950 */
									new UnilibToWinCharSetIDMap(950, 950),       /* cbig5 */
									new UnilibToWinCharSetIDMap(9, 20866),       /* koi8 */
									new UnilibToWinCharSetIDMap(860, 860),       /* cp860 */
									new UnilibToWinCharSetIDMap(863, 863),       /* cp863 */
									new UnilibToWinCharSetIDMap(28591, 28591),   /* iso88591 */
									new UnilibToWinCharSetIDMap(28605, 28605),   /* iso885915 */

									new UnilibToWinCharSetIDMap(852, 852),       /* cp852 */
									new UnilibToWinCharSetIDMap(28592, 28592),
									new UnilibToWinCharSetIDMap(1257, 1257),
									new UnilibToWinCharSetIDMap(855, 855),       /* cp855 */
									new UnilibToWinCharSetIDMap(866, 866),       /* cp866 */
									new UnilibToWinCharSetIDMap(1251, 1251),
									new UnilibToWinCharSetIDMap(13, 28595),
									new UnilibToWinCharSetIDMap(949, 949),       /* cp949 */
									new UnilibToWinCharSetIDMap(32, 20866),
									new UnilibToWinCharSetIDMap(864, 864),       /* cp864 */
									new UnilibToWinCharSetIDMap(1256, 1256),
									new UnilibToWinCharSetIDMap(14, 28596),
									new UnilibToWinCharSetIDMap(869, 869),       /* cp869 */
									new UnilibToWinCharSetIDMap(1253, 1253),
									new UnilibToWinCharSetIDMap(30, 737),
									new UnilibToWinCharSetIDMap(15, 28597),
									new UnilibToWinCharSetIDMap(1255, 1255),
									new UnilibToWinCharSetIDMap(16, 28598),
									new UnilibToWinCharSetIDMap(857, 857),       /* cp857 */
									new UnilibToWinCharSetIDMap(1254, 1254),
									new UnilibToWinCharSetIDMap(17, 28599),
									new UnilibToWinCharSetIDMap(31, 857),
									new UnilibToWinCharSetIDMap(932, 932),
									new UnilibToWinCharSetIDMap(954, 954),
									new UnilibToWinCharSetIDMap(932, 932),
									new UnilibToWinCharSetIDMap(36, 51949),		 /* euckr */
									new UnilibToWinCharSetIDMap(874, 874),       /* cp874 */
									new UnilibToWinCharSetIDMap(33, 874),		 /* tis620 */
									new UnilibToWinCharSetIDMap(1258, 1258),     /* cp1258 */
									new UnilibToWinCharSetIDMap(21, 28605),		 /* iso885915 */
									new UnilibToWinCharSetIDMap(47, 950),
									new UnilibToWinCharSetIDMap(50, 932),
									new UnilibToWinCharSetIDMap(49, 51932)		 /* eucjis */
								};
		/// <summary>
		/// For example, an input of -4 matches the first entry and returns 65001, and 21 returns
		/// 28605, the same result as 28605 itself. An ID with no entry, such as 999, scans the
		/// whole table and throws. Each call costs time in proportion to the table length, since no
		/// index is kept.
		/// </summary>
		internal static int GetWinIDfromUnilibID(int unilibID)
		{
			foreach (UnilibToWinCharSetIDMap cm in UnilibID2WinIDMap)
			{
				if (cm.unilibID == unilibID)
				{
					return cm.winID;
				}
			}
			throw new NotSupportedException("Unsupported charset!");
		}
	}
}
