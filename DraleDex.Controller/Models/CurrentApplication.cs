/*
 * Mutable snapshot of the focused application's text field: its process, text, screen bounds,
 * checking flags, error counts, detected language and error lists. The constructor supplies
 * defaults, so most string, array and list members start empty rather than null.
 */
using DraleDex.Common.Models.Controller;
using DraleDex.Common.Models.CoreChecker;
using DraleDex.UIAccess.Common.Model;

namespace DraleDex.Controller.Models
{
    public class CurrentApplication
    {
        public string ProcessName { get; set; }
        public string FullText { get; set; }
        public string[] VisibleTexts { get; set; }
        public string TextId { get; set; }
        public PositionRectangle BoundingRectangle { get; set; }
        public bool IsCheckingEnabled { get; set; }
        public bool IsSupportedApplication { get; set; }
        public int TotalErrorCount { get; set; }
        /// <summary>
        /// The constructor does not assign this or the recommendations count; both start at the int
        /// default of 0.
        /// </summary>
        public int TotalGrammarErrorCount { get; set; }
        public int TotalRecommendationsCount { get; set; }
        public Language DetectedLanguage { get; set; }
        public List<MainError> ErrorsToShow { get; set; }
        public List<MainError> RecommendationsToShow { get; set; }
        /// <summary>
        /// Unlike ErrorsToShow and RecommendationsToShow, neither this nor
        /// AllTextFieldRecommendations is set by the constructor, so both stay null until a caller
        /// assigns them.
        /// </summary>
        public List<MainError> AllTextFieldErrors { get; set; }
        public List<MainError> AllTextFieldRecommendations { get; set; }

        /// <summary>
        /// Sentence ranges over <see cref="FullText"/>.
        /// </summary>
        public List<SentenceRange> SentenceRanges { get; set; }

        public CurrentApplication()
        {
            ProcessName = string.Empty;
            FullText = string.Empty;
            VisibleTexts = new string[0];
            TextId = string.Empty;
            BoundingRectangle = new PositionRectangle();
            IsCheckingEnabled = false;
            IsSupportedApplication = false;
            TotalErrorCount = 0;
            DetectedLanguage = new Language();
            ErrorsToShow = new List<MainError>();
            RecommendationsToShow = new List<MainError>();
            SentenceRanges = new List<SentenceRange>();
        }
    }
}
