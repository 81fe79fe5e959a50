<%@ Page Language="C#" %><% VisualJS.Page.Handle(); %>
