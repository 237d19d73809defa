// A plain stand-in for TextMesh Pro's text component: it only holds the text that the start prints.
namespace TMPro;

public class TextMeshProUGUI
{
    public string text;
}
