/*
 * Progress update whose fields are all nullable, so a report may leave any part unset; implicit
 * conversions let a bare double or string be passed where a report is expected.
 */
namespace Valvofen.Client.Base.Args
{
    public class ProgressReportArgs
    {
        public bool? IsIndeterminate { get; set; }
        public double? Minimum { get; set; }
        public double? Maximum { get; set; }
        public double? Value { get; set; }
        public string Text { get; set; }

        /// <summary>
        /// Only Value is set, so IsIndeterminate, Minimum, Maximum and Text stay null; for example,
        /// passing 42.5 yields a report with Value 42.5 and nothing else.
        /// </summary>
        public static implicit operator ProgressReportArgs(double value)
        {
            return new ProgressReportArgs { Value = value };
        }

        /// <summary>
        /// Only Text is set, so every numeric field and IsIndeterminate stay null.
        /// </summary>
        public static implicit operator ProgressReportArgs(string text)
        {
            return new ProgressReportArgs { Text = text };
        }
    }
}
