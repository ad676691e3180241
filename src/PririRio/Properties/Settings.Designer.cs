namespace PririRio.Properties
{
   [System.CodeDom.Compiler.GeneratedCode("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "10.0.0.0")]
   internal sealed class Settings : System.Configuration.ApplicationSettingsBase
   {
      private static Settings defaultInstance = (Settings) System.Configuration.SettingsBase.Synchronized(new Settings());

      public Settings ()
      {
      }

      public static Settings Default
      {
         get { return defaultInstance; }
      }

      [System.Configuration.UserScopedSetting]
      [System.Diagnostics.DebuggerNonUserCode]
      [System.Configuration.DefaultSettingValue("C:\\")]
      public string W10FolderPath
      {
         get { return (string) this["W10FolderPath"]; }
         set { this["W10FolderPath"] = value; }
      }

      [System.Configuration.UserScopedSetting]
      [System.Diagnostics.DebuggerNonUserCode]
      [System.Configuration.DefaultSettingValue("Brown")]
      public string ColorBg
      {
         get { return (string) this["ColorBg"]; }
         set { this["ColorBg"] = value; }
      }
   }
}
