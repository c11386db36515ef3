using DraleDex.Common.Models.CoreChecker;
using DraleDex.Common.Models.ErrorCard;
using System;
using System.Collections.Generic;
using System.Drawing;

namespace DraleDex.Common.Models.Controller;

/// <summary>
/// This class holds the information for main error(grammar error, recommendation)
/// </summary>
public class MainError
{
    /// <summary>
    /// Error found by the core checker. Contains the detailed error data.
    /// </summary>
    public Error CoreError { get; set; }

    /// <summary>
    /// this sentence range index id which contain ranges array sentence index
    /// </summary>
    public int ContainingRange { get; set; }

    /// <summary>
    /// sentence index is the current error belongs to sentences(sentence array which contain error in it index) 
    /// second one is start index in this selected sentence
    /// </summary>
    public int StartInRange { get; set; }

    public int EndInRange { get; set; }

    /// <summary>
    /// All possible positions of the error (based on the error and the main sentence text)
    /// </summary>
    public List<Rectangle> Positions { get; set; } = new();

    /// <summary>
    /// red or blue or yellow
    /// </summary>
    public string ErrorColor { get; set; }

    public string ShortDescription { get; set; }

    public MainError(Error coreError)
    {
        CoreError = coreError;
    }

    public bool PositionEquals(ErrorToShow comparison)
    {
        if (Positions.Count != comparison.Positions.Count)
        {
            return false;
        }

        for (int i = 0; i < Positions.Count; i++)
        {
            if (Positions[i] != comparison.Positions[i])
            {
                return false;
            }
        }

        return true;
    }

    public override bool Equals(object? obj)
    {
        if (this == obj)
        {
            return true;
        }

        if (obj is not MainError) return false;

        if (CoreError.Id == ((MainError)obj)?.CoreError.Id && CoreError.OriginalPhrase == ((MainError)obj)?.CoreError.OriginalPhrase
            && CoreError.Start == ((MainError)obj)?.CoreError.Start && CoreError.End == ((MainError)obj)?.CoreError.End)
        {
            return true;
        }

        return false;
    }

    public override int GetHashCode()
    {
        return HashCode.Combine(CoreError?.Id, CoreError?.OriginalPhrase, CoreError?.Start, CoreError?.End);
    }
}
