namespace VisualJS.Web.Forms
{
    // for committing all pre-render actions
    public delegate void RenderDelegate();
}
