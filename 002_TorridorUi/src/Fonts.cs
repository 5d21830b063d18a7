/*
 * Loads four Inter font weights from embedded resources once, in the static constructor, and
 * shares them through static fields read by drawing code.
 */
using RalnoNia;

namespace Torridor.Ui;

public class Fonts
{
    public static PgFont FontRegular;
    public static PgFont FontMedium;
    public static PgFont FontSemiBold;
    public static PgFont FontBold;

    static Fonts()
    {
        FontRegular = EmbeddedResources.Font("Fonts/Inter_18pt-Regular.ttf");
        FontMedium = EmbeddedResources.Font("Fonts/Inter_18pt-Medium.ttf");
        FontSemiBold = EmbeddedResources.Font("Fonts/Inter_18pt-SemiBold.ttf");
        FontBold = EmbeddedResources.Font("Fonts/Inter_18pt-Bold.ttf");
    }
}
