<%@ Control Language="C#" Inherits="Calsarex.Label.Dynamic.MenuControl" %>
