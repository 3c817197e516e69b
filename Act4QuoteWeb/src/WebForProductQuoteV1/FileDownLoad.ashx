<%@ WebHandler Language="C#" Class="WebForProductQuoteV1.FileDownLoad" %>
