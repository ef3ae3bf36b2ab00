/*
 * Holds time limits for the browser's launch, navigation, screenshot, PDF capture and close
 * stages. Every setter clamps negative values to zero, so a stored limit is never below zero.
 */
using System;
using System.Linq;

namespace GrapeCity.Documents.Html
{
    public class TimeoutOptions
    {
        /// <summary>
        /// This is a member-by-member copy, so any new limit must be added here too, or clones will
        /// carry its default instead of the source value.
        /// </summary>
        internal TimeoutOptions Clone()
        {
            return new TimeoutOptions()
            {
                MaxLaunchTime = MaxLaunchTime,
                MaxNavigationTime = MaxNavigationTime,
                MaxScreenshotCaptureTime = MaxScreenshotCaptureTime,
                MaxPdfCaptureTime = MaxPdfCaptureTime,
                MaxCloseTime = MaxCloseTime,
            };
        }

        private int _maxLaunchTime = 30000;
        public int MaxLaunchTime 
        { 
            get => _maxLaunchTime;
            // Example: setting -500 stores 0, and setting 45000 stores 45000.
            set => _maxLaunchTime = Math.Max(0, value); 
        }

        /// <summary>
        /// The value is written as a sum, giving a default of 90000, which is three times the
        /// launch default.
        /// </summary>
        private int _maxNavigationTime = 60000 + 30000;

        public int MaxNavigationTime 
        {
            get => _maxNavigationTime;
            set => _maxNavigationTime = Math.Max(0, value);
        }
        
        private int _maxScreenshotCaptureTime = 20000;
        public int MaxScreenshotCaptureTime 
        {
            get => _maxScreenshotCaptureTime; 
            set => _maxScreenshotCaptureTime = Math.Max(0, value); 
        }

        private int _maxPdfCaptureTime = 20000;
        public int MaxPdfCaptureTime
        {
            get => _maxPdfCaptureTime;
            set => _maxPdfCaptureTime = Math.Max(0, value);
        }

        private int _maxCloseTime = 10000;
        public int MaxCloseTime
        {
            get => _maxCloseTime;
            set => _maxCloseTime = Math.Max(0, value);
        }

        /// <summary>
        /// A shared instance holding the initial values 30000, 90000, 20000, 20000 and 10000.
        /// </summary>
        internal static readonly TimeoutOptions DefaultOptions = new TimeoutOptions();
    }
}
