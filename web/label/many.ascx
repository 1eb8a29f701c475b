<%@ Control Language="C#" Inherits="Calsarex.Label.Dynamic.ManyControl" %>
