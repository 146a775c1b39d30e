/*
 * Data for named groups of review decisions, saved by DecisionStore as JSON; colors stay as
 * strings until they are turned into WPF brushes on request.
 */
using System;
using System.Windows.Media;

namespace Ixremex.Application.Stores.Decisions;

public class Decision
{
    public Guid Id { get; set; }
    public string CallUnderReview { get; set; }
    public bool OutcomeByTeamEnabled { get; set; }
    public string ConfirmedOutcome { get; set; }
    public string SuccessfulDecisionBackgroundColor { get; set; }
    public string OverturnedOutcome { get; set; }
    public string UnsuccessfulDecisionBackgroundColor { get; set; }

    /// <summary>
    /// Ignores the instance's color fields and converts the given string; for example #FF0000 gives
    /// a solid red brush.
    /// </summary>
    public SolidColorBrush GetDecisionBackground(string hex)
    {
        return new SolidColorBrush((Color)ColorConverter.ConvertFromString(hex));
    }
}

public class DecisionGroup
{
    public Guid Id { get; set; }
    public string Name { get; set; }
    public System.Collections.Generic.List<Decision> Decisions { get; set; } = new();
}
