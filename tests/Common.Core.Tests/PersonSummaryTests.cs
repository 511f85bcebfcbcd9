/*
 * Round-trips a PersonSummary holding a plain item and an award item through
 * DataContractSerializer. The check is that the award item comes back as PersonAwarSummaryItem,
 * with its Type kept, and not as the base item.
 */
using System.IO;
using System.Runtime.Serialization;
using Common.Core.Persons.Builders;
using Common.Core.Persons.Models;
using Xunit;

namespace Common.Core.Tests
{
    public class PersonSummaryTests
    {
        [Fact]
        public void AwardItemComesBackThroughDataContractSerializer()
        {
            var summary = new PersonSummary { Type = PersonSummaryType.Awards, Label = "Awards" };
            summary.Values.Add(new PersonSummaryItem { Count = 12, Label = "Films" });
            summary.Values.Add(new PersonAwarSummaryItem { Count = 3, Label = "Oscars", Type = AwardsSummaryType.Nominated });
            // No known types are passed to the serializer, so writing the derived item succeeds
            // only if the contract itself declares PersonAwarSummaryItem as known.
            var serializer = new DataContractSerializer(typeof(PersonSummary));
            var stream = new MemoryStream();
            serializer.WriteObject(stream, summary);
            // The stream is rewound so that ReadObject starts at the written XML and not at its
            // end.
            stream.Position = 0;

            var read = (PersonSummary)serializer.ReadObject(stream);

            Assert.Equal(PersonSummaryType.Awards, read.Type);
            Assert.IsType<PersonSummaryItem>(read.Values[0]);
            Assert.Equal((12, "Films"), (read.Values[0].Count, read.Values[0].Label));
            var award = Assert.IsType<PersonAwarSummaryItem>(read.Values[1]);
            Assert.Equal((3, "Oscars", AwardsSummaryType.Nominated), (award.Count, award.Label, award.Type));
        }
    }
}
