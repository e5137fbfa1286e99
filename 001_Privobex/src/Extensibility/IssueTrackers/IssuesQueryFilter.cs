/*
 * Empty abstract base; each project's CreateQueryFilterAsync supplies a concrete filter.
 */
namespace Privobex.Extensibility.IssueTrackers
{
    public abstract class IssuesQueryFilter
    {
    }
}
