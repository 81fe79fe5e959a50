<%@ Page Language="C#" %>
<%@ Register Assembly="VisualJS" Namespace="VisualJS" TagPrefix="vjs" %>
<!DOCTYPE html>
<html>
<head runat="server"><title>Sample</title></head>
<body>
    <form runat="server">
        <vjs:VisualJSControl ID="app" runat="server" HandlerURL="Handler.aspx" FormName="Sample.MainForm, Sample" />
    </form>
</body>
</html>
