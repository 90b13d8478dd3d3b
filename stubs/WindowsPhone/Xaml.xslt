<?xml version="1.0" encoding="utf-8"?>
<!-- Stand-in for the Windows Phone SDK's XAML code generator: turns a view into its partial class. -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform"
                xmlns:x="http://schemas.microsoft.com/winfx/2006/xaml">
  <xsl:output method="text" />
  <xsl:param name="uri" />

  <xsl:template match="/*">
    <xsl:variable name="namespace">
      <xsl:call-template name="namespace">
        <xsl:with-param name="name" select="@x:Class" />
      </xsl:call-template>
    </xsl:variable>
    <xsl:text>// Generated from the view's XAML at build time.&#10;namespace </xsl:text>
    <xsl:value-of select="$namespace" />
    <xsl:text>&#10;{&#10;    partial class </xsl:text>
    <xsl:value-of select="substring-after(@x:Class, concat($namespace, '.'))" />
    <xsl:text>&#10;    {&#10;</xsl:text>
    <xsl:for-each select="//*[@x:Name]">
      <xsl:text>        internal global::</xsl:text>
      <xsl:call-template name="type" />
      <xsl:value-of select="concat(' ', @x:Name, ';&#10;')" />
    </xsl:for-each>
    <xsl:text>&#10;        public void InitializeComponent()&#10;        {&#10;</xsl:text>
    <xsl:value-of select="concat('            global::System.Windows.Application.LoadComponent(this, new global::System.Uri(&quot;', $uri, '&quot;, global::System.UriKind.Relative));&#10;')" />
    <xsl:for-each select="//*[@x:Name]">
      <xsl:value-of select="concat('            this.', @x:Name, ' = (global::')" />
      <xsl:call-template name="type" />
      <xsl:value-of select="concat(')this.FindName(&quot;', @x:Name, '&quot;);&#10;')" />
    </xsl:for-each>
    <xsl:text>        }&#10;    }&#10;}&#10;</xsl:text>
  </xsl:template>

  <!-- The text before the last dot of a class name. -->
  <xsl:template name="namespace">
    <xsl:param name="name" />
    <xsl:if test="contains($name, '.')">
      <xsl:value-of select="substring-before($name, '.')" />
      <xsl:if test="contains(substring-after($name, '.'), '.')">.</xsl:if>
      <xsl:call-template name="namespace">
        <xsl:with-param name="name" select="substring-after($name, '.')" />
      </xsl:call-template>
    </xsl:if>
  </xsl:template>

  <!-- An element's CLR type: its clr-namespace, or the Silverlight namespace that holds it. -->
  <xsl:template name="type">
    <xsl:choose>
      <xsl:when test="local-name() = 'Storyboard'">System.Windows.Media.Animation</xsl:when>
      <xsl:when test="namespace-uri() = 'http://schemas.microsoft.com/winfx/2006/xaml/presentation'">System.Windows.Controls</xsl:when>
      <xsl:when test="contains(namespace-uri(), ';')">
        <xsl:value-of select="substring-before(substring-after(namespace-uri(), 'clr-namespace:'), ';')" />
      </xsl:when>
      <xsl:otherwise>
        <xsl:value-of select="substring-after(namespace-uri(), 'clr-namespace:')" />
      </xsl:otherwise>
    </xsl:choose>
    <xsl:value-of select="concat('.', local-name())" />
  </xsl:template>
</xsl:stylesheet>
