<%@ WebHandler Language="C#" Class="AppMobile.Dispatch" %>
