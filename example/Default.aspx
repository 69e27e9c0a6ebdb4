<%@ Page Language="C#" %>
<%@ Import Namespace="VALRELIO.Services.Identification.Client" %>
<%@ Import Namespace="VALRELIO.Services.Identification.Context" %>
<% string credential = Authentication.Instance.GetCurrentUserTempCredential(); %>
<!DOCTYPE html>
<html>
<body>
    <p>UserCode: <span id="userCode"><%= HttpUtility.HtmlEncode(SessionContext.Current.UserCode) %></span> (<%= HttpUtility.HtmlEncode(SessionContext.Current.UserToken.UserName) %>)</p>
    <p>TempCredential: <span id="tempCredential"><%= credential %></span></p>
    <p>UserID: <span id="userID"><%= Authentication.Instance.GetUserIDByTempCredential(credential) %></span></p>
    <p><a href="Services/Identification/logout.ashx">注销</a></p>
</body>
</html>
