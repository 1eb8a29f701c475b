<%@ Control Language="C#" Inherits="Calsarex.Label.Dynamic.ListControl" %>
