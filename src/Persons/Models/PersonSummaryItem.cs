/*
 * Data-contract items that pair a label with a count. The KnownType attribute lets
 * PersonAwarSummaryItem, which adds an AwardsSummaryType, be serialized wherever the base item
 * type is declared, such as in PersonSummary.Values.
 */
using System.Runtime.Serialization;
using Common.Core.Persons.Builders;

namespace Common.Core.Persons.Models
{
    [DataContract]
    [KnownType(typeof(PersonAwarSummaryItem))]
    public class PersonSummaryItem
    {
        [DataMember]
        public int Count { get; set; }
        
        [DataMember]
        public string Label { get; set; }
    }
    
    [DataContract]
    public class PersonAwarSummaryItem:PersonSummaryItem
    {
        [DataMember]
        public AwardsSummaryType Type { get; set; }
        
    }
}
