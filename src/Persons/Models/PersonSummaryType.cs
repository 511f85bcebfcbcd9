/*
 * Kinds of person summary; Awards is the only one defined.
 */
namespace Common.Core.Persons.Models
{
    public enum PersonSummaryType
    {
        Awards
    }
}
