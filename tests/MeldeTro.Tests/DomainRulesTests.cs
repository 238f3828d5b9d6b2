using MeldeTro.Domain.Common.Identifiers;

namespace MeldeTro.Tests;

public sealed class DomainRulesTests
{
    [Fact]
    public void IdTextRoundTripsThroughGuidParse()
    {
        var id = SceneNodeId.New();

        var parsed = new SceneNodeId(Guid.Parse(id.ToString()));

        Assert.Equal(id, parsed);
    }
}
