/*
 * Whether an award count in a person summary counts wins or nominations.
 */
namespace Common.Core.Persons.Builders
{
    public enum AwardsSummaryType
    {
        Won,
        Nominated
    }
}
