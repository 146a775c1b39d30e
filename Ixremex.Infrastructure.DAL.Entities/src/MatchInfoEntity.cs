/*
 * Plain data holder for one match between two teams, each with a WPF bitmap logo.
 */
using System;
using System.Windows.Media.Imaging;

namespace Ixremex.Infrastructure.DAL.Entities
{
    public class MatchInfoEntity
    {
        public Guid Id { get; set; }
        public string Date { get; set; }
        public string Time { get; set; }
        /// <summary>
        /// Separate from the Date and Time strings; nothing here keeps them in sync.
        /// </summary>
        public DateTime Timestamp { get; set; }
        public BitmapImage TeamALogo { get; set; }
        public string TeamA { get; set; }
        public BitmapImage TeamBLogo { get; set; }
        public string TeamB { get; set; }
    }
}
