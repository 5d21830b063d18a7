using Torridor.Data.Localization;
using Torridor.Ui;

namespace Torridor.Tests;

/// <summary>The program's texts as it loads them: the English files its parts ship, read through Loc.</summary>
[Collection(nameof(ProcessLog))]
public sealed class TextTests
{
    /// <summary>A counted text shows its count in the form for that count.</summary>
    [Fact]
    public void ACountedTextShowsItsCountInTheFormForThatCount()
    {
        Loc.Use("en", Loc.ResourcesOf(typeof(UiText).Assembly));
        Assert.Equal("1 member", UiText.MemberCount(1).ToString());
        Assert.Equal("3 members", UiText.MemberCount(3).ToString());
    }
}
