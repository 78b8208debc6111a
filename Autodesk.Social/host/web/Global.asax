<%@ Application Language="C#" Inherits="Autodesk.Social.Files.Services.Global" %>
