/*
 * Data-contract summary of a person: a type, a label and counted items. The item list starts
 * empty, so items can be added without a null check.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Common.Core.Persons.Models
{
    [DataContract]
    public class PersonSummary
    {
        public PersonSummary()
        {
            Values = new List<PersonSummaryItem>();
        }

        [DataMember]
        public PersonSummaryType Type { get; set; }

        [DataMember]
        public string Label { get; set; }

        [DataMember]
        public List<PersonSummaryItem> Values { get; set; }
    }
}
