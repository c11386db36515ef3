using NLog;
using System;
using System.Collections.Generic;
using System.Drawing;

namespace DraleDex.Common.Models.Controller;

/// <summary>
/// This is class contain main sentence (checked by the core checker) data.
/// </summary>
public class MainSentence
{
    /// <summary>
    /// Main sentence start index relative to the full text from UIA
    /// </summary>
    public int StartIndex { get; set; }

    /// <summary>
    /// Main sentence end index relative to the full text from UIA
    /// </summary>
    public int EndIndex { get; set; }

    public int Length => EndIndex - StartIndex;

    public List<MainPhrase> Phrases = new();
    public Paragraph[] Paragraphs = Array.Empty<Paragraph>();
    public List<Rectangle> Positions = new();
    public List<Models.RedLineError> Highlights = new();
    public string HighlightColor { get; set; } = CommonMethods.TryGetColor("BrandDefault", "#5C4CFF");

    public string CombinedPhrases { get; set; } = string.Empty;
    public string SubmissionId { get; set; } = string.Empty;

    public string ModelId { get; set; } = string.Empty;

    public MainSentenceProperties Properties { get; set; } = new MainSentenceProperties();

    public ToolboxOption SelectedOption { get; set; } = new ToolboxOption();
}
