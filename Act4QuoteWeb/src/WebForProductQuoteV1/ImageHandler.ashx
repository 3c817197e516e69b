<%@ WebHandler Language="C#" Class="WebForProductQuoteV1.ImageHandler" %>
