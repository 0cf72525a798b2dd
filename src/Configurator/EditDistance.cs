using System;

namespace Configurator
{
    /// <summary>
    /// Word similarity for the concept search: 1 - (Levenshtein distance / length of the longer word),
    /// so identical words give 1 and words with nothing in common give 0.
    /// </summary>
    public static class EditDistance
    {
        public static double GetSimilarity(string conceptWord, string searchWord)
        {
            int longer = Math.Max(conceptWord.Length, searchWord.Length);
            if (longer == 0) return 1;

            return 1.0 - (double)GetDistance(conceptWord, searchWord) / longer;
        }

        // Insertions, deletions and substitutions each cost 1; two rows of the table are kept.
        private static int GetDistance(string a, string b)
        {
            int[] previous = new int[b.Length + 1];
            int[] current = new int[b.Length + 1];

            for (int j = 0; j <= b.Length; j++) previous[j] = j;

            for (int i = 1; i <= a.Length; i++)
            {
                current[0] = i;
                for (int j = 1; j <= b.Length; j++)
                {
                    int cost = a[i - 1] == b[j - 1] ? 0 : 1;
                    current[j] = Math.Min(Math.Min(current[j - 1] + 1, previous[j] + 1), previous[j - 1] + cost);
                }

                int[] swap = previous;
                previous = current;
                current = swap;
            }

            return previous[b.Length];
        }
    }
}
