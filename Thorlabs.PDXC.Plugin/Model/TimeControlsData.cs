using System;

namespace Thorlabs.PDXC.Plugin.Model
{
    /// <summary>
    /// This is a plain data holder for time controls. Every property stores and returns its value
    /// unchanged, with no validation.
    /// </summary>
    public class TimeControlsData
    {
        private DateTime date;

        private string details;

        private TimeSpan duration;

        /// <summary>
        /// A plain integer value; it is not range-checked here.
        /// </summary>
        private int sparklineValue;

        private string venue;

        /// <summary>
        /// Gets or sets the date.
        /// </summary>
        /// <value>The date.</value>
        public DateTime Date
        {
            get
            {
                return this.date;
            }

            set
            {
                this.date = value;
            }
        }

        /// <summary>
        /// Gets or sets the details.
        /// </summary>
        /// <value>The details.</value>
        public string Details
        {
            get
            {
                return this.details;
            }

            set
            {
                this.details = value;
            }
        }

        /// <summary>
        /// Gets or sets the duration.
        /// </summary>
        /// <value>The time duration.</value>
        public TimeSpan Duration
        {
            get
            {
                return this.duration;
            }

            set
            {
                this.duration = value;
            }
        }

        /// <summary>
        /// Gets or sets the sparkline value.
        /// </summary>
        /// <value>The sparkline value.</value>
        public int SparklineValue
        {
            get
            {
                return this.sparklineValue;
            }

            set
            {
                this.sparklineValue = value;
            }
        }

        /// <summary>
        /// Gets or sets the venue.
        /// </summary>
        /// <value>The venue.</value>
        public string Venue
        {
            get
            {
                return this.venue;
            }

            set
            {
                this.venue = value;
            }
        }
    }
}
