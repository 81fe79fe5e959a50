/*
 * Kinds of client-side documents: local or external scripts, CSS and images, plus HTML.
 */
namespace VisualJS.Service
{
    public enum ClientSideDocuments
    {
        Script,
        CSS,
        Image,
        ExternalScript,
        ExternalCSS,
        ExternalImage,
        HTML
    }
}
