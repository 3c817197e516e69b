/*
 * Keeps one JSON settings file per Act database and user under the roaming application-data
 * folder, and defines the settings model stored in it. ConfigManager's constructor creates the
 * folder chain and sets the static imgPath, which other code uses as the place for logos and saved
 * e-mails. LoadConfig and SaveConfig then read and replace the whole file, turning a
 * ConfigurationItem into JSON and back. ConfigurationItem carries the defaults used when no file
 * exists yet; TemplateItem and CurrencyObject are its list entries.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Act.Framework;

namespace Act4QuoteWeb
{
    class ConfigManager
    {

        public static string sConfigFileName = "QuoteConfig.json";
        public static string imgPath { get; set; }

        /// <summary>
        /// Root folder for all databases and users; each constructor call nests database and user
        /// folders below it.
        /// </summary>
        private static string folderPath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\Act4Quote.Config";


        public string sConfigPath = "";

        /// <summary>
        /// Each directory level is created only when it does not exist yet, so constructing the
        /// manager again for the same user is harmless.
        /// </summary>
        public ConfigManager(string UsernamePath,string DatabaseNamePath)
        {
            if (!System.IO.Directory.Exists(folderPath))
            {
                System.IO.Directory.CreateDirectory(folderPath);
            }

            if ((System.IO.Directory.Exists(folderPath+ "\\" + DatabaseNamePath) == false))
            {
                System.IO.Directory.CreateDirectory(folderPath + "\\" + DatabaseNamePath);
            }

            if ((System.IO.Directory.Exists(folderPath+ "\\" + DatabaseNamePath + "\\" + UsernamePath) == false))
            {
                System.IO.Directory.CreateDirectory(folderPath + "\\"+ DatabaseNamePath +"\\" + UsernamePath);
            }
            // imgPath is static, so it holds the folder of the most recently constructed manager,
            // not one per instance.
            imgPath = folderPath + "\\" + DatabaseNamePath + "\\" + UsernamePath;
            sConfigPath = System.IO.Path.Combine(imgPath, sConfigFileName);
        }
        /// <summary>
        /// Typed text (an e-mail subject, a quote number) made fit to name a file in imgPath: a
        /// character that no file name may hold on some system, a folder separator among them,
        /// becomes '_', so the file stays in imgPath.
        /// </summary>
        public static string FileNamePart(string text)
        {
            // Each forbidden character is a split point and the pieces are rejoined with '_', for
            // example "a/b:c" becomes "a_b_c"; the extra list adds the Windows-forbidden
            // characters on systems whose own list is shorter.
            return string.Join("_", text.Split(System.IO.Path.GetInvalidFileNameChars().Concat("\\/:*?\"<>|").ToArray()));
        }
        public ConfigurationItem LoadConfig()
        {
            try
            {

                // A missing file is not an error: null tells the caller to build and save a
                // default ConfigurationItem.
                if (!System.IO.File.Exists(sConfigPath))
                {
                    return null;
                }

                string str = "";
                using (System.IO.StreamReader sr = new System.IO.StreamReader(sConfigPath, System.Text.Encoding.UTF8))
                {
                    String line;
                    // Read lines from the file until the end of 
                    // the file is reached.
                    while ((line = sr.ReadLine()) != null)
                    {
                        // Lines are joined without line breaks; JSON treats those only as
                        // whitespace between tokens, so the parsed result is the same.
                        str += line;
                    }
                }

                return Newtonsoft.Json.JsonConvert.DeserializeObject<ConfigurationItem>(str);

            }
            catch (Exception ex)
            {
                // Read or parse failures are rethrown with a readable prefix and the original
                // exception kept as the inner one.
                throw new Exception("Couldn't load the configuration file. " + ex.Message, ex);
            }
        }

        public bool SaveConfig(ConfigurationItem config)
        {
            try
            {
                string output = Newtonsoft.Json.JsonConvert.SerializeObject(config);
                // The old file is removed before it is recreated, so a successful call leaves only
                // the new JSON; the method returns true or throws, never false.
                if (System.IO.File.Exists(sConfigPath))
                {
                    System.IO.File.Delete(sConfigPath);
                }
                using (System.IO.TextWriter tw = System.IO.File.CreateText(sConfigPath))
                {
                    tw.Write(output);
                }
                return true;
            }
            catch (Exception ex)
            {
                throw new Exception("Couldn't write the config to file. " + ex.Message, ex);
            }
        }

    }


    public class ConfigurationItem
    {

        public int quoteNumberConf { get; set; }
        public string imagePath { get; set; }
        public string footerText { get; set; }
        public string quoteProffix { get; set; }
        public string saleTaxNumber { get; set; }
        public string disclaimerText { get; set; }
        public string colorCode { get; set; }
        public string fontColorCode { get; set; }
        public string titleFont { get; set; }
        public string BrandFont { get; set; }
        public string tableFont { get; set; }
        /// <summary>
        /// The two sizes are public fields rather than properties; Json.NET serializes public
        /// fields too, so they are still saved and loaded.
        /// </summary>
        public int titlefontSize;
        public int tablefontSize;
        public string defaultCurrency { get; set; }
        public string emailBody { get; set; }
        public bool showgridLine { get; set; }
        public bool hasExchange { get; set; }
        public DateTime validto { get; set; }
        public List<CurrencyObject> CurrencyList { get; set; }
        public Dictionary<string, float> TaxTypes { get; set; }
        public List<TemplateItem> TemplateList { get; set; }
        /// <summary>
        /// These defaults apply to every new settings file and to any value missing from a loaded
        /// JSON file.
        /// </summary>
        public ConfigurationItem()
        {
            this.saleTaxNumber = "";
            this.imagePath = "";
            this.footerText = "";
            this.disclaimerText = "";
            this.emailBody = "";
            // The default quote prefix is today's date as yyyy-MM-dd followed by an underscore,
            // fixed at the moment the object is created.
            this.quoteProffix = DateTime.Now.ToString("yyyy-MM-dd") + "_";
            this.hasExchange = true;
            this.quoteNumberConf = 0;
            // Colours are stored as "R,G,B" text with each part 0 to 255; the default is a white
            // header with black text.
            this.colorCode = "255,255,255";
            this.fontColorCode = "0,0,0";
            this.titleFont = "Times New Roman";
            this.tableFont = "Times New Roman";
            this.titlefontSize = 9;
            this.tablefontSize = 9;

            // The default currency is the English currency name of the United States region,
            // whatever the server's culture is.
            System.Globalization.RegionInfo regionInfo = new System.Globalization.RegionInfo("en-US");
            this.defaultCurrency = regionInfo.CurrencyEnglishName;
            this.validto = System.DateTime.Today.AddDays(30);
            this.showgridLine = false;
            this.CurrencyList = new List<CurrencyObject>();
            this.TaxTypes = new Dictionary<string, float>();
            this.TemplateList = new List<TemplateItem>();
        }
    }

    public class TemplateItem
    {
        public string quoteProffix { get; set; }
        public string Name { get; set; }
        public string imagePath { get; set; }
        public string footerText { get; set; }
        public string saleTaxNumber { get; set; }
        public string disclaimerText { get; set; }
        public int colorName { get; set; }
        public int FontColor { get; set; }
        public string titleFont { get; set; }
        public string BrandFont { get; set; }
        public string tableFont { get; set; }
        public bool showgridLine { get; set; }
        public bool hasExchange { get; set; }
        public DateTime validto { get; set; }
        public float titlefontSize { get; set; }
        public float tablefontSize { get; set; }
        public string emailcontant { get; set; }
        public string Suffix { get; set; }

        /// <summary>
        /// Returning Name makes a list control show a template by its name.
        /// </summary>
        public override string ToString()
        {
            return Name;
        }
    }
    
    public class CurrencyObject
    {
        public string Name { get; set; }
        public bool IsDefault { get; set; }
    }
}
