// Stand-in for Vuplex.WebView.WebPluginType (the Vuplex web view is not here): the browser engine behind a web view; Mock is this stand-in's own, blank one.
namespace Vuplex.WebView
{
    public enum WebPluginType
    {
        Mock,
        AndroidGecko,
        UniversalWindowsPlatform
    }
}
