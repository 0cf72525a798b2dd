/*
 * Defines WordStatistic rows, which sort from most to least frequent, and a window class with
 * nothing beyond its XAML setup.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace ResearchUtility
{
    public class WordStatistic : IComparable
    {
        public string Word { get; set; }
        public int TotalOccurrence { get; set; }
        public double TotalOccurrencePercentage { get; set; }
        public string MappedAs { get; set; }

        public WordStatistic(string word, int count, double percentage, string mappedAs)
        {
            Word = word;
            TotalOccurrence = count;
            TotalOccurrencePercentage = percentage;
            MappedAs = mappedAs;
        }

        public int CompareTo(object obj)
        {
            // Negating the comparison sorts by TotalOccurrence in descending order: 5 against 3
            // gives -1, so the word seen 5 times comes first; equal counts give 0.
            return -(this.TotalOccurrence.CompareTo((obj as WordStatistic).TotalOccurrence));
            
        }
    }

    /// <summary>
    /// Interaction logic for WordStatisticsWindow.xaml
    /// </summary>
    public partial class WordStatisticsWindow : Window
    {
        public WordStatisticsWindow()
        {
            InitializeComponent();
        }
    }
}
