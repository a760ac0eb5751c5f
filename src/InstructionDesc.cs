using System.Xml.Serialization;

/// <summary>
/// A level's briefing text, read from Resources "Levels/&lt;Name&gt;/InstructionDesc" by
/// OLInstruction:
/// <code>
/// &lt;InstructionDesc&gt;
///   &lt;CoverPage&gt;
///     &lt;LogoName&gt;logo_hf&lt;/LogoName&gt;        (logo_hd, logo_hf, logo_r or logo_s)
///     &lt;Shippable0&gt;Tomato&lt;/Shippable0&gt;
///     &lt;Shippable1&gt;&lt;/Shippable1&gt;           (empty for a one-product level)
///   &lt;/CoverPage&gt;
///   &lt;FlavorText&gt;
///     &lt;Text&gt;...&lt;/Text&gt;
///     &lt;Signed&gt;...&lt;/Signed&gt;
///   &lt;/FlavorText&gt;
/// &lt;/InstructionDesc&gt;
/// </code>
/// </summary>
[XmlRoot("InstructionDesc")]
public class InstructionDesc
{
    public CoverPageDesc CoverPage;
    public FlavorTextDesc FlavorText;

    public class CoverPageDesc
    {
        public string LogoName;
        public string Shippable0;
        public string Shippable1;
    }

    public class FlavorTextDesc
    {
        public string Text;
        public string Signed;
    }
}
