/*
 * Holds four fixed groups of resolution pairs. The largest entries are 2560x1440, 2560x1600,
 * 2400x1600 and 2560x1920, ratios of 16:9, 16:10, 3:2 and 4:3. Row 0 of every group is {0, 0}, and
 * rows 1 to 5 go down in size.
 */
using UnityEngine;
namespace PreferenceType
{
    /// <summary>
    /// Declared without an access modifier, so the class is internal to its assembly.
    /// </summary>
    class ResolutionTable
    {
        /// <summary>
        /// A jagged array of two-dimensional arrays: table[g][r, 0] and table[g][r, 1] are the two
        /// numbers of row r in group g. For example, table[1][2, 0] is 1920 and table[1][2, 1] is
        /// 1200, and every group has GetLength(0) equal to 6. readonly fixes only the outer array
        /// reference, so the stored numbers can still be changed.
        /// </summary>
        public static readonly int[][,] table = new[] { new[,] {
                                                                  {0, 0},
                                                                  {2560, 1440},
                                                                  {2048, 1152},
                                                                  {1680, 945},
                                                                  {1280, 720},
                                                                  {1152, 648},
                                                                },
                                                     new[,] {
                                                                  {0, 0},
                                                                  {2560,1600},
                                                                  {1920,1200},
                                                                  {1680,1050},
                                                                  {1440,900},
                                                                  {1280,768}
                                                                },
                                                      new[,] {
                                                                  {0, 0},
                                                                  {2400,1600},
                                                                  {1920,1280},
                                                                  {1600,1024},
                                                                  {1440,960},
                                                                  {1280,864},
                                                                },
                                                      new[,] {
                                                                  {0, 0},
                                                                  {2560,1920},
                                                                  {1920,1440},
                                                                  {1600,1200},
                                                                  {1440,1080},
                                                                  {1280,960},
                                                                },};
    }
}
