/*
 * Immutable record holding the fields of one issue that a tracker project yields.
 */
using System;

namespace Privobex.Extensibility.IssueTrackers
{
    public sealed record IssueTrackerIssue(string Id, string Status, string Type, string Title, string Description, string Submitter, DateTime? SubmittedDate, bool IsClosed, string Url);
}
