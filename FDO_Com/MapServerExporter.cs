/*
 * Exports the visible layers of a named AutoCAD Map map as MapServer files: a .map file, a symbol
 * set, one include file per layer and one SVG per point symbol. MSExporter samples each layer's
 * first readable feature for its geometry kind and fetches the layer's feature source and layer
 * definition XML. BuildMapFile then writes the map header and passes each collected layer through
 * ParseLayer, BuildVectorLayer and BuildSymbol. The open writers, layertype and the symbol counter
 * are instance fields shared by these steps, so MSExporter must run first and layertype must match
 * the layer whose file is open. Small parsers read symbol path strings, and EllpArcBBox gives arc
 * extents.
 */
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Autodesk.Gis.Map;
using Autodesk.Gis.Map.Platform;
using OSGeo.MapGuide;
using OSGeo.MapGuide.Schema;
using OSGeo.MapGuide.Schema.FeatureSource;
using OSGeo.MapGuide.Schema.LayerDefinition;
using System;
using System.Linq;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.IO;
using System.Xml.Serialization;
using Path = OSGeo.MapGuide.Schema.LayerDefinition.Path;
using Text = OSGeo.MapGuide.Schema.LayerDefinition.Text;

namespace FDO_Com
{
    /// <summary>
    /// Holds the state of one export run in instance fields that MSExporter and BuildMapFile
    /// overwrite on every call; only hatchTable is static and so shared by every instance.
    /// </summary>
    public class MapServerExporter
    {
        /// <summary>
        /// Preset hatch definitions keyed by symbol name. Each Hatch carries a symbol field, which
        /// BuildPresetSymbol writes into the symbol set, and a style field, which it writes into
        /// the layer file's STYLE block.
        /// </summary>
        private static SerializableDictionary<string, Hatch> hatchTable = new SerializableDictionary<string, Hatch>();

        /// <summary>
        /// Multiplier for literal and parameter ScaleX/ScaleY values in SVG point symbols, so a
        /// ScaleX of 2 gives sx 20; stroke widths are multiplied by it once more on top of sx.
        /// </summary>
        private const int factor = 10;
        // elenco layer da esportare in mapServer
        // layers è formato ognuno:
        //   1) int geometry type
        //   2) FeatureSourceType con le informazioni di connessione al dbspaziale
        //   3) BaseLayerDefinitionType con le informazioni di stile del layer
        //   4) oggetto layer interno

        private List<Tuple<int, FeatureSourceType, BaseLayerDefinitionType, LorraLinLayer>> layers;

        /// <summary>
        /// The map found by name in MSExporter; its name and coordinate system feed the WEB
        /// metadata, the PROJECTION block and the srid in each layer's DATA line.
        /// </summary>
        AcMapMap map;
        //numero di stili e simboli progressivo
        int counter;

        /// <summary>
        /// Bare file name of the symbol set, written into the map's SYMBOLSET line; BuildMapFile
        /// assigns it before BuildNameSection reads it, and the map file refers to it relative to
        /// its own folder.
        /// </summary>
        string symbolnamefile;
        /// <summary>
        /// Map file name, the map name plus .map; BuildNameSection strips the extension again to
        /// get the MAP NAME.
        /// </summary>
        string mapnamefile;
        //nome dei file di output

        StreamWriter mapfile;           //file mappa
        /// <summary>
        /// Symbol set writer, open for the whole BuildMapFile run; the symbol helpers append SYMBOL
        /// blocks to it while writing the matching STYLE blocks to layerfile.
        /// </summary>
        StreamWriter symbolfile;        //file dei simboli
        /// <summary>
        /// Writer for the current layer's include file; BuildMapFile replaces it for each layer and
        /// closes it after ParseLayer, so the helpers below write into the layer being processed.
        /// </summary>
        StreamWriter layerfile;         //file dei layer
        /// <summary>
        /// Geometry kind of the layer being processed: 1 point, 2 line, 3 polygon after folding.
        /// MSExporter sets it while sampling, and BuildMapFile resets it from each tuple, since by
        /// then it holds only the last sampled layer's value.
        /// </summary>
        int layertype;
        /// <summary>
        /// Looks up the active document's editor on each access, so messages go to whichever
        /// drawing is current when they are written.
        /// </summary>
        Editor ed { get { return Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.Editor; } }
        /// <summary>
        /// Fetches the MapGuide resource service on each access; both XML readers below go through
        /// it.
        /// </summary>
        AcMapResourceService rs { get { return AcMapServiceFactory.GetService(MgServiceType.ResourceService) as AcMapResourceService; } }
        /// <summary>
        /// Database credentials copied by MSExporter just before BuildMapFile;
        /// ParseConnectionParameters writes them into each layer's CONNECTION string as given.
        /// </summary>
        string sUserName;
        string sUserPassword;

        //inizializza la tabella dei simboli 
        private static void initializeHatchTable(string filename)
        {

            // The table is emptied on every export, so after this method ANSI31 is its only entry
            // and the ContainsKey test below always passes.
            hatchTable.Clear();

            //se non c'è ANSI31 aggiungilo
            if (!hatchTable.ContainsKey("ANSI31"))
            {
                // The leading tabs match the nesting depth at which BuildPresetSymbol writes these
                // texts into the symbol and layer files.
                hatchTable.Add("ANSI31", new Hatch(

                                                "\t\t\tSYMBOL " + "'" + "ANSI31" + "'" + "\n" +
                                                "\t\t\tANGLE " + "45" + "\n" +
                                                "\t\t\tSIZE " + "10" + "\n" +
                                                "\t\t\tWIDTH " + "1",

                                                "\t\tNAME " + "'" + "ANSI31" + "'" + "\n" +
                                                "\t\tTYPE " + "HATCH" + "\n")
                                                );
            }

        }

        // estrae la definizione di connessione al dbspaziale
        private FeatureSourceType GetConnectionParameters(MgLayerBase layer)
        {
            // get the XML content
            MgResourceIdentifier fsId = new MgResourceIdentifier(layer.GetFeatureSourceId());
            // Reads the feature source resource named by the layer and deserializes it into
            // FeatureSourceType; a missing resource or XML that doesn't match the schema throws,
            // and MSExporter's per-layer catch then drops the layer.
            MgByteReader featureTypeStyleContent = rs.GetResourceContent(fsId);
            // ToString hands the reader's XML content to the serializer as one string.
            TextReader rt = new StringReader(featureTypeStyleContent.ToString());

            //deserialize
            XmlSerializer xs = new XmlSerializer(typeof(FeatureSourceType));
            // The cast holds because the serializer was built for FeatureSourceType; later only
            // its Parameter list is read.
            FeatureSourceType feat = (FeatureSourceType)xs.Deserialize(rt);

            return feat;
        }

        // estrae la definizione del layer
        private BaseLayerDefinitionType GetLayerDefinition(MgLayerBase layer)
        {
            // get the XML content
            MgResourceIdentifier fsId = layer.GetLayerDefinition();
            // Unlike the feature source, the layer definition's resource identifier comes straight
            // from the layer.
            MgByteReader featureTypeStyleContent = rs.GetResourceContent(fsId);
            TextReader rt = new StringReader(featureTypeStyleContent.ToString());

            //deserialize
            XmlSerializer xs = new XmlSerializer(typeof(LayerDefinition));
            // The document root is LayerDefinition, which wraps one concrete definition (vector,
            // drawing or grid); Item returns that inner object, and ParseLayer later dispatches on
            // its runtime type.
            LayerDefinition feat = (LayerDefinition)xs.Deserialize(rt);

            return feat.Item;
        }

        //funzione pubblica cha chiama tutte le altre funzioni necesarie ad esportare il disegno
        public void MSExporter(string user, string password, double minX, double minY, double maxX, double maxY, string projectPath, string mapName, List<LorraLinLayer> layerDefinitions)
        {
            // Numbers are read from symbol paths and written to the files with a dot for decimals,
            // whatever the user's culture.
            System.Globalization.CultureInfo culture = System.Threading.Thread.CurrentThread.CurrentCulture;
            // With the invariant culture on the thread, double.Parse reads and string
            // concatenation writes numbers with a dot; the finally block puts the caller's culture
            // back even when an exception escapes.
            System.Threading.Thread.CurrentThread.CurrentCulture = System.Globalization.CultureInfo.InvariantCulture;
            try
            {
                //inizializzazione
                AcMapMapManagementService mapManagementService = AcMapMapManagementService.GetInstance(HostApplicationServices.WorkingDatabase);
                // Maps are looked up by name in the working database's map collection; the found
                // map is kept in a field for the later header and connection writers.
                AcMapMapCollection maps = mapManagementService.GetMaps();
                map = (AcMapMap)maps.GetItem(mapName);



                // When no map is found, the method ends without writing files or messages.
                if (map != null)
                {
                    // Resetting the counter restarts symbol numbering, so SVG file names repeat
                    // from one export to the next; BuildMapFile empties the output folder first,
                    // so old and new files don't mix.
                    counter = 0;
                    // A fresh list per call, so layers from an earlier export are not carried into
                    // this one.
                    layers = new List<Tuple<int, FeatureSourceType, BaseLayerDefinitionType, LorraLinLayer>>();
                    foreach (LorraLinLayer item in layerDefinitions)
                    {

                        AcMapLayer layer = Utility.GetLayerById(item);
                        //se il layer è visibile nel map provo a recuperare i dati geometrici per conoscere il tipo di geom (punti, poly, linee)
                        if (layer != null && layer.Visible)
                        {
                            // An empty query options object selects every feature; the loop below
                            // reads only until the first feature whose geometry decodes, since one
                            // geometry is taken to type the whole layer.
                            MgFeatureQueryOptions queryOptions = new MgFeatureQueryOptions();
                            MgFeatureReader reader = layer.SelectFeatures(queryOptions);
                            bool Continue = false;
                            layer.GetLayerDefinition();
                            // ReadNext runs before the flag is tested, so the reader advances once
                            // more after the geometry is found; a layer whose features all lack
                            // geometry leaves Continue false and is skipped.
                            while (reader.ReadNext() && !Continue)
                            {
                                // The null check below skips features without geometry bytes;
                                // MgAgfReaderWriter turns the AGF bytes into an MgGeometry.
                                MgByteReader geomReader = reader.GetGeometry(layer.GetFeatureGeometryName());
                                MgAgfReaderWriter geomReaderWriter = new MgAgfReaderWriter();
                                if (geomReader != null)
                                {
                                    MgGeometry geom = geomReaderWriter.Read(geomReader);

                                    //assegno il tipo di geometria cha ha il layer secondo i valori di mapguide
                                    layertype = geom.GetGeometryType();
                                    // Setting the flag ends the loop and marks the layer as
                                    // exportable; layertype keeps the raw code until the mapping
                                    // below.
                                    Continue = true;
                                }
                            }
                            // The reader is closed before the resource service is queried for this
                            // layer's definitions.
                            reader.Close();

                            //se ho una geometria devo elaborare solo le geometrie con associata una rappresentazione grafica
                            if (Continue)
                            {
                                if (layertype == 4)
                                    layertype = 1;
                                else if (layertype == 6)
                                    layertype = 3;
                                else if (layertype == 5)
                                    layertype = 2;
                                // A failure while fetching or deserializing either resource drops
                                // only this layer; the message goes to the command line and the
                                // loop carries on with the next definition.
                                try
                                {
                                    // estraggo le proprietà di connessione
                                    FeatureSourceType featuresource = GetConnectionParameters(layer);

                                    // estraggo le proprietà di definizione del layer
                                    BaseLayerDefinitionType layerDef = GetLayerDefinition(layer);

                                    //creo una quaterna comprendente il tipo di geometria, le proprietà di connessione
                                    // le proprietà di definizione e l'oggetto layer trovato
                                    Tuple<int, FeatureSourceType, BaseLayerDefinitionType, LorraLinLayer> layerEntry = new Tuple<int, FeatureSourceType, BaseLayerDefinitionType, LorraLinLayer>(layertype, featuresource, layerDef, item);

                                    //aggiungo il nuovo layer da elaborare per i simboli alla lista
                                    layers.Add(layerEntry);
                                    
                                }
                                catch (Exception s)
                                {
                                    ed.WriteMessage(String.Format(" - ERRORE AGGIUNTA LAYER: {0}\nTRACE: \n{1}\n", s.Message, s.StackTrace));
                                    // No output writer has been opened in this run yet, so this
                                    // only closes writers left from an earlier run, if any.
                                    CloseFiles();
                                }
                            }

                        }
                    }

                    //se ho almeno un layer proseguo con l'elaborazione
                    if (layers.Count > 0)
                    {
                        //inizializzo la tabella dell simboli con quelli di preset
                        initializeHatchTable(projectPath + "preset.xml");
                        // Credentials go into fields before BuildMapFile because
                        // ParseConnectionParameters reads them from there; the fixed layer file
                        // name passed next is used only for non-vector layers.
                        sUserName = user;
                        sUserPassword = password;

                        //partendo dalla base dati dei  geometrici costruisco il file e i relativi simboli
                        BuildMapFile(projectPath, mapName, "symbols.sym", "layer.map",
                            minX,
                            minY,
                            maxX,
                            maxY);
                    }
                    else
                        ed.WriteMessage("Nessun Layer da esportare" + "\n");
                }




            }
            catch (Exception s)
            {
                // Any exception outside the per-layer catch ends the export here: message, stack
                // trace and source go to the command line, and nothing is rethrown to the caller.
                ed.WriteMessage(s.Message + "\n");
                ed.WriteMessage(s.StackTrace + "\n");
                ed.WriteMessage(s.Source + "\n");
            }
            finally
            {
                // Runs after success and failure alike, so the user's number format is restored.
                System.Threading.Thread.CurrentThread.CurrentCulture = culture;
            }


        }

        //per ora non lo implementiamo
        private void BuildGridLayer(GridLayerDefinitionType layer)
        {
        }
        //per ora non lo implementiamo
        private void BuildDrawingLayer(DrawingLayerDefinitionType layer)
        {
        }
        //parse dei layers
        private void ParseLayer(string projectPath, BaseLayerDefinitionType baseLayerDefinitionType, FeatureSourceType feature, LorraLinLayer layerDef)
        {
            // Dispatch by the definition's runtime type. Only vector layers produce content; the
            // drawing and grid builders have empty bodies, so those layers get an include file
            // that stays empty.
            if (baseLayerDefinitionType is VectorLayerDefinitionType)
            {
                BuildVectorLayer(projectPath, (VectorLayerDefinitionType)baseLayerDefinitionType, feature, layerDef);
            }
            if (baseLayerDefinitionType is DrawingLayerDefinitionType)
            {
                BuildDrawingLayer((DrawingLayerDefinitionType)baseLayerDefinitionType);
            }
            if (baseLayerDefinitionType is GridLayerDefinitionType)
            {
                BuildGridLayer((GridLayerDefinitionType)baseLayerDefinitionType);
            }
        }

        // crea i parametri di connessione al DB relativi alla tipologia di connessione
        private string ParseConnectionParameters(FeatureSourceType fst, string table, string field)
        {
            // Builds the connection lines of a LAYER block for MapServer's SQL Server plugin,
            // taking server and database from the feature source's Service and DataStore
            // parameters and user and password from the fields set by MSExporter.
            string value = "";
            string database = "";
            string server = "";
            // Without a Parameter list both names stay empty and the CONNECTION string is still
            // written, with blank server and database.
            if (fst.Parameter != null)
            {
                foreach (NameValuePairType p in fst.Parameter)
                {
                    // Only these two names are read; a repeated name keeps the value of its last
                    // occurrence.
                    switch (p.Name)
                    {
                        case "Service":
                            server = p.Value;
                            break;
                        case "DataStore":
                            database = p.Value;
                            break;
                    }
                }
            }
            value += "\tCONNECTIONTYPE PLUGIN\n";
            value += "\tPLUGIN \"C:\\MapServer\\bin\\ms\\plugins\\mssql2008\\msplugin_mssql2008.dll\"";
            value = value + String.Format("\tCONNECTION \"Server={0}; uid={1}; pwd={2}; database={3}; Integrated Security=false\"\n", server, sUserName, sUserPassword, database);
            
            // The srid clause is added only when the map has a coordinate system. Example: field
            // Geometry, table Roads and EPSG code 4326 give DATA "Geometry FROM Roads  USING
            // srid=4326", with two spaces because the format and the clause each add one.
            string srid = "";
            if(map.CoordinateSystem != null)
                srid = " USING srid=" + map.CoordinateSystem.EpsgCode;
            value += string.Format("\tDATA \"{0} FROM {1} {2}\"\n", field, table, srid);
            // Two PROCESSING directives for the plugin: deferred closing keeps the database
            // connection for reuse between layers, and the WKB flag reads geometries as well-known
            // binary. The last line has no trailing newline because the caller writes the whole
            // string with WriteLine.
            value += string.Format("\tPROCESSING \"CLOSE_CONNECTION=DEFER\"\n");
            value += string.Format("\tPROCESSING \"MSSQL_READ_WKB=TRUE\"");
            return value;
        }

        /// <summary>
        /// These helpers read signed decimals in order from a command string. double.Parse follows
        /// the current culture, which MSExporter makes the invariant one.
        /// </summary>
        private void GetTwoNumbers(string input, out double number1, out double number2)
        {
            // Matches an optional sign followed by either a decimal with a fractional part or an
            // integer, so command letters, commas and spaces are skipped. Example: "M 1.5,-2"
            // yields 1.5 and -2. With fewer numbers present, the failed match has an empty Value
            // and double.Parse throws FormatException.
            string pattern = @"[-+]?([\d]*\.\d+|\d+)";
            Match match = Regex.Match(input, pattern);
            number1 = double.Parse(match.Value);
            number2 = double.Parse(match.NextMatch().Value);
        }

        /// <summary>
        /// Reads only the first number of a one-argument command such as "h 3" or "V -2.5";
        /// anything after it is ignored.
        /// </summary>
        private void GetOneNumber(string input, out double number1)
        {
            string pattern = @"[-+]?([\d]*\.\d+|\d+)";
            Match match = Regex.Match(input, pattern);
            number1 = double.Parse(match.Value);
        }

        /// <summary>
        /// Reads the seven arguments of an SVG arc command in path order: radii rx and ry, x-axis
        /// rotation, large-arc flag, sweep flag and end point. Example: "A 5,5 0 0 1 10,0" gives 5,
        /// 5, 0, 0, 1, 10, 0. Each NextMatch continues after the previous number, and a missing
        /// argument throws FormatException.
        /// </summary>
        private void GetSevenNumbers(string input, out double number1, out double number2, out double number3, out double number4, out double number5, out double number6, out double number7)
        {
            string pattern = @"[-+]?([\d]*\.\d+|\d+)";
            Match match = Regex.Match(input, pattern);
            number1 = double.Parse(match.Value);
            number2 = double.Parse((match = match.NextMatch()).Value);
            number3 = double.Parse((match = match.NextMatch()).Value);
            number4 = double.Parse((match = match.NextMatch()).Value);
            number5 = double.Parse((match = match.NextMatch()).Value);
            number6 = double.Parse((match = match.NextMatch()).Value);
            number7 = double.Parse((match = match.NextMatch()).Value);
        }

        //interpreta la geometria in ingresso e produce una parte della symbolfile
        public string ParseGeometry(string geom)
        {
            // Converts a symbol path string into MapServer POINTS lines, one "x y" pair per
            // drawing command with y negated and two decimals. The string is cut into commands by
            // searching for the next command letter after the current one, and each command's
            // argument text runs up to that letter.
            int end = geom.Length;
            int i = 0;
            int j = 0;
            bool nantiabs = true;
            // isfirst lets the first l, L, h, V or v command store its own raw arguments in
            // fmx/fmy, the point that z and Z return to.
            bool isfirst = true;

            string output = "";


            //for computing bbox
            double x0 = 0;
            // x0/y0 hold the pen position that relative commands add to; cur_x/cur_y hold the
            // point just written.
            double y0 = 0;
            double fmx = 0;
            double fmy = 0;
            double cur_x = 0;
            double cur_y = 0;
            // Command letters that end the previous command's argument text; other characters are
            // stepped over one at a time by the default case.
            char[] delimiterChars = { 'm', 'M', 'l', 'L', 'H', 'h', 'V', 'v', 'A', 'a', 'z', 'Z' };
            while (i < end)
            {
                nantiabs = true;
                // Searching from i + 1 skips the command letter at i itself; with no later letter
                // the command runs to the end of the string.
                j = geom.IndexOfAny(delimiterChars, i + 1);

                if (j == -1)
                {
                    j = end;
                }
                double x, y;
                // A and a write nothing here, and m and H only parse their numbers, so they
                // neither move the pen nor write a point.
                switch (geom[i])
                {
                    case 'A':
                    case 'a':
                        break;
                    case 'm':
                        GetTwoNumbers(geom.Substring(i, j - i), out x, out y);
                        break;
                    case 'M':
                        // Every M after the first output line first writes a "-99 -99" pair, which
                        // MapServer vector symbols read as a pen lift, so separate subpaths are
                        // not joined by a stroke.
                        if (!(output == ""))
                        {
                            output += "-99 -99" + " ";
                        }
                        GetTwoNumbers(geom.Substring(i, j - i), out x, out y);
                        x0 = x;
                        y0 = y;
                        cur_x = x0;
                        cur_y = y0;
                        fmx = cur_x;
                        fmy = cur_y;
                        // Example: "M 1,2 l 3,1" writes "1.00 -2.00" here and "4.00 -3.00" for the
                        // l command, since l adds its arguments to the pen position.
                        output += String.Format("\t\t\t{0:F} {1:F}\n", cur_x, -cur_y);
                        break;
                    case 'l':
                        GetTwoNumbers(geom.Substring(i, j - i), out x, out y);
                        cur_x = x;
                        cur_y = y;
                        if (isfirst)
                        {
                            isfirst = false;
                            fmx = cur_x;
                            fmy = cur_y;
                        }
                        // The raw arguments were stored as fmx/fmy if this was the first drawing
                        // command; only now are they offset by the pen position.
                        cur_x += x0;
                        cur_y += y0;
                        output += String.Format("\t\t\t{0:F} {1:F}\n", cur_x, -cur_y);
                        x0 = cur_x;
                        y0 = cur_y;
                        break;
                    case 'L':
                        GetTwoNumbers(geom.Substring(i, j - i), out x, out y);
                        cur_x = x;
                        cur_y = y;
                        if (isfirst)
                        {
                            isfirst = false;
                            fmx = cur_x;
                            fmy = cur_y;
                        }
                        // Absolute point, written as given with y negated like every other point.
                        output += String.Format("\t\t\t{0:F} {1:F}\n", cur_x, -cur_y);
                        x0 = cur_x;
                        y0 = cur_y;
                        break;
                    case 'H':
                        GetOneNumber(geom.Substring(i, j - i), out x);
                        break;
                    case 'h':
                        GetOneNumber(geom.Substring(i, j - i), out x);
                        cur_x = x;
                        if (isfirst)
                        {
                            isfirst = false;
                            fmx = cur_x;
                        }
                        // h moves horizontally by its argument and keeps cur_y, so the written
                        // point uses the y of the last vertical or full move.
                        cur_x = x0 + cur_x;
                        output += String.Format("\t\t\t{0:F} {1:F}\n", cur_x, -cur_y);
                        x0 = cur_x;
                        break;
                    case 'V':
                        // V is handled like v except on the first drawing command: nantiabs is
                        // reset to true on every pass, so once isfirst is false the value is added
                        // to the previous y.
                        GetOneNumber(geom.Substring(i, j - i), out y);
                        cur_y = y;
                        if (isfirst)
                        {
                            isfirst = false;
                            fmy = cur_y;
                        }
                        else if (nantiabs)
                            cur_y = y0 + cur_y;
                        output += String.Format("\t\t\t{0:F} {1:F}\n", cur_x, -cur_y);
                        y0 = cur_y;
                        break;
                    case 'v':
                        GetOneNumber(geom.Substring(i, j - i), out y);
                        cur_y = y;
                        if (isfirst)
                        {
                            isfirst = false;
                            fmy = cur_y;
                        }
                        cur_y = y0 + cur_y;
                        output += String.Format("\t\t\t{0:F} {1:F}\n", cur_x, -cur_y);
                        y0 = cur_y;
                        break;
                    case 'z':
                    case 'Z':
                        // Close returns the pen to fmx/fmy and writes that point again, so the
                        // outline ends where the stored start lies.
                        x0 = cur_x = fmx;
                        y0 = cur_y = fmy;
                        output += String.Format("\t\t\t{0:F} {1:F}\n", cur_x, -cur_y);
                        break;
                    default:
                        // A character that is not a command letter, such as leading whitespace, is
                        // stepped over by one position.
                        j = i + 1;
                        break;
                }

                i = j;

            }
            return output;
        }

        //dato il colore esadecimale produce la stringa di testo che serve nel file mappa per definire il colore
        private string ParseColor(string color)
        {

            // Parses the colour as hexadecimal and keeps the low 24 bits as red, green and blue;
            // an alpha byte above them is dropped. Example: "FF336699" gives "51 102 153". An
            // eight-digit value with a high first digit comes back negative from Convert.ToInt32,
            // but the masks still pick out the right bytes; non-hex text throws FormatException.
            int value = Convert.ToInt32(color, 16);
            int r, g, b;
            b = (value & 0xff);
            g = (value & 0xff00) / 0x100;
            r = (value & 0xff0000) / 0x10000;

            return String.Format("{0} {1} {2}", r, g, b);

        }


        //partendo dalla base dati dei  geometrici costruisce il file e i relativi simboli
        public void BuildMapFile(string mainPath, string projName, string symbolfile, string layerfile,
            double minX,
            double minY,
            double maxX,
            double maxY)
        {
            // mainPath must end with a directory separator, since it is joined by plain
            // concatenation; the output folder is mainPath plus the map name.
            string projectPath = mainPath + projName + System.IO.Path.DirectorySeparatorChar;
            // crea un file

            try
            {
                //imposto il nome del file mappa xxxxxx.map
                mapnamefile = projName + ".map";

                //crea la cartella dove vengono raccolti tutti i file (esiste in autocad)
                if (!Directory.Exists(projectPath))
                {
                    Directory.CreateDirectory(projectPath);
                }
                else
                {
                    //cancella le vecchia versione se esiste
                    DirectoryInfo di = new DirectoryInfo(projectPath);

                    // An existing folder is emptied of every file and subfolder, including ones
                    // this exporter did not write, so each run's outputs stand alone.
                    foreach (FileInfo file in di.GetFiles())
                    {
                        file.Delete();
                    }
                    foreach (DirectoryInfo dir in di.GetDirectories())
                    {
                        dir.Delete(true);
                    }
                    ed.WriteMessage("Cartella {0} ripristinata." + "\n", projectPath);
                }


                //crea file mappa e file simboli
                mapfile = new StreamWriter(projectPath + mapnamefile, false);
                this.symbolfile = new StreamWriter(projectPath + symbolfile, false);

                //imposta il nome del simbolo
                this.symbolnamefile = symbolfile;

                //inizializzo il file mappa
                int layerCounter = 0;
                // Order matters: header comments, then the MAP block opening with name, extent,
                // symbol set and output format, then PROJECTION and WEB, then the INCLUDE lines,
                // and last FooterComments, whose END closes the MAP block.
                HeaderComments();
                BuildNameSection(projectPath + mapnamefile,
                        minX,
                        minY,
                        maxX,
                        maxY);

                BuildProjSection();
                BuildWebSection();


                //inizializza il file dei simboli
                this.symbolfile.WriteLine("SYMBOLSET");


                //lista che conterrà le sezioni include dei layer
                List<string> includesection = new List<string>();

                mapfile.WriteLine("\t# Start of layers include section");

                //gestione dei layer
                foreach (Tuple<int, FeatureSourceType, BaseLayerDefinitionType, LorraLinLayer> item in layers)
                {
                    //ciclo su ogni layer per scrivere i layer e i rispettivi simboli
                    //calcola il nome del file che conterrà il layer
                    //  get layer definition
                    string filelayer = layerCounter + "_" + layerfile;
                    if (item.Item3 is VectorLayerDefinitionType)
                    {
                        // Vector layers are named after their feature class. A second layer with the
                        // same feature class gets the layer counter in front of that name.
                        filelayer = ((VectorLayerDefinitionType)item.Item3).FeatureName.Replace(":", "_").Replace(" ", "_") + ".layer";
                        // Example: FeatureName "Schema:Roads Main" gives
                        // "Schema_Roads_Main.layer", and a later layer with the same feature name
                        // at position 3 gets "3_Schema_Roads_Main.layer".
                        if (includesection.Contains("\tINCLUDE \"" + filelayer + "\""))
                            filelayer = layerCounter + "_" + filelayer;
                    }

                    //crea il file dei layer
                    this.layerfile = new StreamWriter(projectPath + filelayer, false);
                    // The first layer file is printed with a label, the rest are indented to line
                    // up under it.
                    if (layerCounter == 0)
                        ed.WriteMessage("Layer file....: {0}" + "\n", filelayer);
                    else
                        ed.WriteMessage("                {0}" + "\n", filelayer);

                    // layertype is taken from the tuple before parsing because BuildVectorLayer
                    // and the symbol builders choose TYPE, PATTERN and colour keywords from it.
                    layertype = item.Item1;
                    //scrive all'interno del file dei layer
                    ParseLayer(projectPath, item.Item3, item.Item2, item.Item4);


                    //se esiste almeno un layer da includere nel file mappa aggiungere la sezione alla lista di sezioni da includere
                    includesection.Add("\tINCLUDE \"" + filelayer + "\"");

                    this.layerfile.Close();
                    layerCounter++;
                }

                //con questo ciclo inverso si ottengono correttamente i layers in ordine
                includesection.Reverse();
                //qui vengono aggiunte le sezioni include al file mappa
                foreach (string s in includesection)
                    mapfile.WriteLine(s);


                // chiude i file e basta
                FooterComments();

                // The symbol set is closed before the map file; if an exception struck earlier,
                // the catch below closes whatever is still open instead.
                this.symbolfile.WriteLine("END #SYMBOLSET");
                //crea il file dei simboli

                this.symbolfile.Close();
                mapfile.Close();

                ed.WriteMessage("Map File......: {0}" + "\n", projectPath + mapnamefile);

            }
            catch (Exception e)
            {
                // Any failure while writing stops the export; CloseFiles then closes the writers
                // that were opened, and partly written files stay in the folder.
                ed.WriteMessage(String.Format(" - ECCEZIONE BuildMapFile(): {0}\nTRACE: \n{1}\n", e.Message, e.StackTrace));
                CloseFiles();
            }

        }

        /// <summary>
        /// Closes the three writers that are set; the fields keep their references, and closing an
        /// already closed StreamWriter does nothing, so calling this again has no further effect.
        /// </summary>
        private void CloseFiles()
        {
            if (this.mapfile != null)
            {
                this.mapfile.Close();
            }
            if (this.layerfile != null)
            {
                this.layerfile.Close();
            }
            if (this.symbolfile != null)
            {
                this.symbolfile.Close();
            }
        }

        /// <summary>
        /// Writes the comment header at the top of the map file, before the MAP keyword.
        /// </summary>
        private void HeaderComments()
        {
            mapfile.WriteLine("# Map file generated by : IxraRix");
            mapfile.WriteLine("# Version 0.1");
            mapfile.WriteLine("# Edit this file to customize for your interface.");
            mapfile.WriteLine("# Not all sections are complete. See comments for details.");
            mapfile.WriteLine("# ");
        }

        /// <summary>
        /// Defines an output format named agg that renders PNG through the AGG driver with RGBA and
        /// transparency; BuildNameSection writes it inside the MAP block.
        /// </summary>
        void BuildOutputSection()
        {
            mapfile.WriteLine("OUTPUTFORMAT");
            mapfile.WriteLine("\tNAME " + "agg");
            mapfile.WriteLine("\tDRIVER AGG/PNG");
            mapfile.WriteLine("\tIMAGEMODE RGBA");
            mapfile.WriteLine("\tTRANSPARENT ON");
            mapfile.WriteLine("END");
        }

        /// <summary>
        /// Opens the MAP block, which FooterComments closes. The name is the map file name without
        /// its extension, the extent is written in the current culture (invariant during an
        /// export), and units are fixed to meters.
        /// </summary>
        void BuildNameSection(string pathfile,
            double minX,
            double minY,
            double maxX,
            double maxY)
        {


            mapfile.WriteLine("MAP");
            string name = System.IO.Path.GetFileNameWithoutExtension(pathfile);
            mapfile.WriteLine("\tNAME \"" + name + "\"");
            mapfile.WriteLine("\tUNITS meters");
            mapfile.WriteLine("\tIMAGECOLOR 255 255 255");
            mapfile.WriteLine(String.Format("\tEXTENT {0} {1} {2} {3}",
                minX,
                minY,
                maxX,
                maxY));
            // symbolnamefile must already be set; the map file names the symbol set without a
            // folder, so it is looked up next to the map file.
            mapfile.WriteLine(String.Format("\tSYMBOLSET \"{0}\"", symbolnamefile));
            BuildOutputSection();
            mapfile.WriteLine();
        }

        /// <summary>
        /// Writes the map's projection from its EPSG code; without a coordinate system the
        /// PROJECTION block is written empty.
        /// </summary>
        void BuildProjSection()
        {
            mapfile.WriteLine("# Start of projection definition");
            mapfile.WriteLine("PROJECTION");
            if (map.CoordinateSystem != null)
                mapfile.WriteLine("\t\"init=epsg:{0}\"", map.CoordinateSystem.EpsgCode);
            mapfile.WriteLine("END");
            mapfile.WriteLine("");
        }

        /// <summary>
        /// Writes the WEB block with OWS, WMS and WFS metadata: titles from the map name, every
        /// request type enabled, and the EPSG code as SRS when a coordinate system exists. The
        /// image path lines and the template stay commented out.
        /// </summary>
        void BuildWebSection()
        {
            mapfile.WriteLine("# Start of web interface definition");
            mapfile.WriteLine("WEB");
            mapfile.WriteLine("\t# On Windows systems, /tmp and /tmp/ms_tmp/ should be created at");
            mapfile.WriteLine("\t# the root of the drive where the .MAP file resides.");
            mapfile.WriteLine("\t#IMAGEPATH '/ms4w/tmp/ms_tmp/'");
            mapfile.WriteLine("\t#IMAGEURL '/ms_tmp/'");
            mapfile.WriteLine("");
            mapfile.WriteLine("\t# WMS server settings");
            mapfile.WriteLine("\tMETADATA");
            mapfile.WriteLine("\t\t'ows_title' '" + map.Name + "'");
            mapfile.WriteLine("\t\t'ows_onlineresource' ''");
            if (map.CoordinateSystem != null)
                mapfile.WriteLine("\t\t'ows_srs' 'EPSG:" + map.CoordinateSystem.EpsgCode + "'");
            mapfile.WriteLine("");
            mapfile.WriteLine("\t\twfs_enable_request \"*\"");
            mapfile.WriteLine("\t\twfs_title \"" + map.Name + "\"");
            mapfile.WriteLine("\t\twms_enable_request \"*\"");
            mapfile.WriteLine("\t\twms_title \"" + map.Name + "\"");
            if (map.CoordinateSystem != null)
                mapfile.WriteLine("\t\twfs_srs 'EPSG:" + map.CoordinateSystem.EpsgCode + "'");
            mapfile.WriteLine("\tEND");
            mapfile.WriteLine("\t#TEMPLATE 'fooOnlyForWMSGetFeatureInfo'");
            mapfile.WriteLine("END");
            mapfile.WriteLine("");
        }

        // trasforma l'espressione in ingresso in un espressione valida per mapserver
        string ConvertToken(string astring)
        {
            // Turns one comparison into MapServer syntax: the left side loses its double quotes
            // and is wrapped in brackets as an attribute, and the right side loses single quotes.
            // Text without any of the operators returns an empty string.
            string expr = "";

            // Two-character operators are tested before their one-character forms, and = last,
            // because "<=" also contains "<" and "=".
            if (astring.Contains("<="))
            {
                // Collapsing "<=" to "<" lets a one-character split yield field and value.
                // Example: the token "AREA" <= 50 becomes [AREA] <= 50.
                string str_new = astring.Replace("<=", "<");
                string[] s = str_new.Split('<');
                expr = "[" + s[0].Replace("\"", "").Trim() + "] <= " + s[1].Replace("'", "").Trim();
            }
            else if (astring.Contains("<"))
            {
                string[] s = astring.Split('<');
                expr = "[" + s[0].Replace("\"", "").Trim() + "] < " + s[1].Replace("'", "").Trim();
            }
            else if (astring.Contains(">="))
            {
                string str_new = astring.Replace(">=", ">");
                string[] s = str_new.Split('>');
                expr = "[" + s[0].Replace("\"", "").Trim() + "] >= " + s[1].Replace("'", "").Trim();
            }
            else if (astring.Contains(">"))
            {
                string[] s = astring.Split('>');
                expr = "[" + s[0].Replace("\"", "").Trim() + "] > " + s[1].Replace("'", "").Trim();
            }
            else if (astring.Contains("="))
            {
                string[] s = astring.Split('=');
                // A quoted right side makes a string comparison: NAME = 'Rome' becomes '[NAME]' eq
                // 'Rome', keeping the quotes; an unquoted one stays numeric, as in [CODE] = 3.
                if (s[1].Contains("'"))
                    expr = "'[" + s[0].Replace("\"", "").Trim() + "]' eq " + s[1].Trim();
                else
                    expr = "[" + s[0].Replace("\"", "").Trim() + "] = " + s[1].Replace("'", "").Trim();
            }
            return expr;
        }

        //converte l'espressione mapguide in una espressione mapserver
        string ConvertExpression(string astring)
        {
            // Splits a filter on the upper-case word AND and converts each part, joining the
            // results with AND again; a filter without AND goes to ConvertToken whole. Example:
            // "A" > 1 AND "B" = 'x' becomes [A] > 1 AND '[B]' eq 'x'.
            string expr = "";
            if(astring.Contains("AND"))
            {
                // AND is replaced by a single & so String.Split can cut on one character.
                string str_new = astring.Replace("AND", "&");
                string[] span = str_new.Split('&');
                // bfirst keeps the joining AND off the front of the result.
                bool bfirst = true;
                foreach (string s in span){
                    if (!bfirst)
                        expr += " AND ";
                    else
                        bfirst = false;

                    expr += ConvertToken(s);
                }


            }else{
                expr = ConvertToken(astring);
            }


            return expr;
        }


        //costrutto l'elenco di symboli e i layer assocato ad ognuno
        private void BuildVectorLayer(string projectPath, VectorLayerDefinitionType layer, FeatureSourceType feature, LorraLinLayer layerDef)
        {
            //controlla che esistano le vectorscaleRange

            if (layer.VectorScaleRange == null)
            {
                // Without scale ranges nothing is written and the layer's include file stays
                // empty.
                return;
            }

            //una volta impostato il percorso procede con l'esportazione del simbolo
            VectorScaleRangeType[] vrange = layer.VectorScaleRange;


            //scorrimento delle visibility range (maxscale e minscale)
            foreach (VectorScaleRangeType vs in vrange)
            {
                // Each scale range becomes its own LAYER block with the same NAME, differing only
                // in its scale denominators and classes.
                layerfile.WriteLine("LAYER");
                // The name joins the source code, the iPrCode value and the feature name with
                // invalid characters replaced; for feature Schema:Roads the name ends in
                // Schema_Roads.
                layerfile.WriteLine(String.Format("\tNAME \"{0}_{1}_{2}\"",  layerDef.Source.sCode, layerDef.iPrCode, ReplaceInvalidLayerName(layer.FeatureName)));
                // Codes other than 1, 2 and 3 write no TYPE line. Lines get opacity 80 and
                // polygons 50, while points keep MapServer's default.
                switch (layertype) //assegna tipologia invece di fissarla
                {
                    case 1:
                        layerfile.WriteLine("\tTYPE POINT");
                        break;
                    case 2:
                        layerfile.WriteLine("\tTYPE LINE");
                        layerfile.WriteLine(String.Format("\tOPACITY {0}", 80));
                        break;
                    case 3:
                        layerfile.WriteLine("\tTYPE POLYGON");
                        layerfile.WriteLine(String.Format("\tOPACITY {0}", 50));
                        break;

                }
                layerfile.WriteLine("\tMETADATA");

                // Layer metadata comes from the layerDef entry; the bool bSelectable prints as
                // True or False.
                layerfile.WriteLine("\t\t'ows_title' '{0}'", layerDef.sLabel);
                layerfile.WriteLine("\t\t'gml_featureid' '{0}'", layerDef.Source.sIdField);
                layerfile.WriteLine("\t\t'selectable' '{0}'", layerDef.bSelectable);
                layerfile.WriteLine("\t\t'editable' 'false'");
                layerfile.WriteLine("\t\t'expandInLegend' 'true'");
                layerfile.WriteLine("\t\t'displayInLegend' 'true'");
                layerfile.WriteLine("\tEND");
                
                layerfile.WriteLine("\tSTATUS ON");

                // The part after the last colon of the feature name is used as the table name:
                // Schema:Roads gives Roads, and a name without a colon is used whole.
                int loc = layer.FeatureName.LastIndexOf(':');
                string ft = layer.FeatureName;
                if (loc != -1)
                {
                    ft = layer.FeatureName.Substring(loc + 1);
                }
                // The layer's geometry property becomes the column in the DATA statement.
                layerfile.WriteLine(ParseConnectionParameters(feature, ft, layer.Geometry));
                // MinScale is always written; MaxScale only when the definition specifies one, so
                // an open-ended range has no upper limit.
                layerfile.WriteLine("\tMINSCALEDENOM "+ vs.MinScale);
                if (vs.MaxScaleSpecified)
                    layerfile.WriteLine("\tMAXSCALEDENOM "+ vs.MaxScale);

                //per ogni range di scala in cui è visibile il layer, bisogna generare il simbolo
                object[] items = vs.Items;


                // Only composite styles are turned into classes; other style items in the range
                // are skipped.
                foreach (object it in items)
                {
                    if (it is CompositeTypeStyle)
                    {
                        CompositeTypeStyle cts = ((CompositeTypeStyle)it);
                        CompositeRule[] crule = cts.CompositeRule;

                        // Each composite rule becomes one CLASS.
                        foreach (CompositeRule cr in crule)
                        {
                            CompositeSymbolization cz = cr.CompositeSymbolization;
                            SymbolInstance[] symbols = (cz.SymbolInstance);

                            // mark lets the first symbol instance of a rule open the CLASS and
                            // write its name and filter; the END written after the instances
                            // closes it.
                            bool mark = true;
                            // gestisce i simboli all'interno del range di scala in oggetto
                            foreach (SymbolInstance si in symbols)
                            {
                                if (mark)
                                {
                                    mark = false;
                                    #region Scale
                                    // SIZEUNITS is written at LAYER level, before the CLASS, when
                                    // the first instance of a rule sizes itself in mapping units;
                                    // a layer with several such rules repeats the line.
                                    if (si.SizeContext == SizeContextType.MappingUnits)
                                        layerfile.WriteLine("\tSIZEUNITS meters");
                                    #endregion
                                    layerfile.WriteLine("\tCLASS");
                                    //test se il nomelayer non è vuoto
                                    
                                    if (cr.LegendLabel != "")
                                    {
                                        // An empty legend label falls back to C_ plus the table
                                        // name, so classes from unlabeled rules share one name.
                                        layerfile.WriteLine(String.Format("\t\tNAME '{0}'", cr.LegendLabel));
                                    }
                                    else
                                    {
                                        layerfile.WriteLine(String.Format("\t\tNAME 'C_{0}'", ft));
                                    }
                                    //gestione dei filtri
                                    if (cr.Filter != null)
                                    {
                                        // The MapGuide filter is converted and wrapped in
                                        // parentheses, the form MapServer uses for a logical
                                        // EXPRESSION.
                                        string expression = ConvertExpression(cr.Filter);

                                        layerfile.WriteLine(String.Format("\t\tEXPRESSION ({0})", expression));
                                    }
                                }

                                bool isInside = false;
                                // A symbol instance is built only when its geometry context
                                // matches the layer's kind: point for 1, line string for 2,
                                // polygon for 3. An Unspecified or mismatched context, such as a
                                // point symbol on a polygon layer, adds nothing to the class.
                                switch (si.GeometryContext)
                                {
                                    case GeometryContextType.Point:
                                        if (layertype == 1)
                                            isInside = true;
                                        else
                                            isInside = false;
                                        break;
                                    case GeometryContextType.LineString:
                                        if (layertype == 2)
                                            isInside = true;
                                        else
                                            isInside = false;
                                        break;
                                    case GeometryContextType.Polygon:
                                        if (layertype == 3)
                                            isInside = true;
                                        else
                                            isInside = false;
                                        break;
                                    case GeometryContextType.Unspecified:
                                        isInside = false;
                                        break;
                                }

                                if (isInside)
                                {
                                    // The raw feature name is passed on; only the SVG symbol names
                                    // built from it are cleaned of colons and spaces.
                                    BuildSymbol(projectPath, si, layer.FeatureName);
                                }
                            }
                            // Written for every rule, closing the CLASS opened by its first
                            // instance.
                            layerfile.WriteLine("\tEND #CLASS");

                        }
                    }
                }
                layerfile.WriteLine("END #LAYER");
            }
        }

        /// <summary>
        /// Closes the MAP block opened by BuildNameSection, so it has to be the last write to the
        /// map file.
        /// </summary>
        void FooterComments()
        {
            mapfile.WriteLine("");
            mapfile.WriteLine("END");
        }

        private Dictionary<string, string> GetParamTable(SimpleSymbolDefinition simple, SymbolInstance symbol)
        {
            // Builds the parameter values for one simple symbol: defaults from its parameter
            // definitions first, then this instance's overrides for the same symbol name. Keys are
            // the symbol name, an underscore and the identifier, so parameter FILLCOLOR of symbol
            // Pin is stored as Pin_FILLCOLOR; lookups elsewhere build the same key from a %NAME%
            // reference with the percent signs removed.
            Dictionary<string, string> paramTable = new Dictionary<string, string>();

            if (simple.ParameterDefinition != null && simple.ParameterDefinition.Parameter != null)
                foreach (Parameter p in simple.ParameterDefinition.Parameter)
                {
                    if (!paramTable.ContainsKey(simple.Name + p.Identifier))
                        paramTable[simple.Name +"_"+ p.Identifier] = p.DefaultValue;
                }
            
            // Overrides carrying another symbol name belong to another part of a compound and are
            // left out; for the same identifier a later override replaces the earlier value.
            if (symbol.ParameterOverrides != null && symbol.ParameterOverrides.Override != null)
                foreach (Override o in symbol.ParameterOverrides.Override)
                {
                    if (o.SymbolName == simple.Name)
                    {
                        paramTable[simple.Name + "_" + o.ParameterIdentifier] = o.ParameterValue;
                    }
                }

            return paramTable;
        }
        /// <summary>
        /// Renders each Path and Text graphic of a simple symbol as SVG elements. Through x and y
        /// it returns the offset that centres the symbol in its viewBox, and through rotation the
        /// value of the point usage's angle parameter, empty when none matches.
        /// </summary>
        private string BuildSVGSymbol(SimpleSymbolDefinition simple, SymbolInstance symbol, string layername, out double x, out double y, out string rotation)
        {
            double sx = 1;
            double sy = 1;
            string scale = "";
            string content_path_d = "";
            string style = "";
            string content_path_param = "";
            string fill = "";


            rotation = "";
            string path = "";

            x = 0;
            y = 0;
            
            Dictionary<string, string> dict = GetParamTable(simple, symbol);
            string output = "";
            foreach (GraphicBase g in simple.Graphics)
            {
                if (g is Path)
                {
                    Path p = (Path)g;


                    GetGeoPar(p.Geometry);
                    content_path_d = p.Geometry;
                    // This pattern matches arcs with sweep flag 0 or 1 and writes the opposite flag, each
                    // arc in one pass. The flip compensates for the negative y scale, which would
                    // otherwise mirror the arc's turning direction.
                    Regex sweepFlag = new Regex(@"A (?<first>[+-]?\d*[.\d]*,[+-]?\d*[.\d]*) (?<second>[+-]?\d*[.\d]*) (?<third>\d) (?<sweep>[01]) (?<fifth>[+-]?\d*.\d*,[+-]?\d*[.\d]*)");
                    path = sweepFlag.Replace(content_path_d, m => "A " + m.Groups["first"].Value + " " + m.Groups["second"].Value + " " + m.Groups["third"].Value
                        + (m.Groups["sweep"].Value == "0" ? " 1 " : " 0 ") + m.Groups["fifth"].Value);
                    // The offset is measured on the flipped path; it comes back as minus half the
                    // extent times 1.5 and is scaled further below.
                    ComputeTranslation(path, ref x, ref y);

                    sx = 1;
                    sy = 1;

                    // A value containing % is a parameter reference, resolved from the table
                    // below; a literal is multiplied by factor, so ScaleX 2 gives sx 20.
                    if (!symbol.ScaleX.Contains("%"))
                        sx = Double.Parse(symbol.ScaleX) * factor;

                    if (!symbol.ScaleY.Contains("%"))
                        sy = Double.Parse(symbol.ScaleY) * factor;

                    // A parameter whose key names ScaleX or ScaleY together with this symbol
                    // replaces the literal scale; its value must parse as a number or double.Parse
                    // throws.
                    foreach (KeyValuePair<string, string> kvp in dict)
                    {

                        if (kvp.Key.Contains("ScaleX") && kvp.Key.Contains(simple.Name))
                            sx = Double.Parse(kvp.Value) * factor;

                        if (kvp.Key.Contains("ScaleY") && kvp.Key.Contains(simple.Name))
                            sy = Double.Parse(kvp.Value) * factor;

                    }

                    // Colours are ARGB hex strings, and the last six characters are the RGB part:
                    // 0xff336699 gives stroke:#336699.
                    if (p.LineColor != null && !p.LineColor.Contains("%"))
                    {
                        style = "stroke:#" + p.LineColor.Substring(p.LineColor.Length - 6) + ";";

                    }


                    if (p.LineWeight != null && !p.LineWeight.Contains("%"))
                    {
                        content_path_param = "stroke-width:" + (Double.Parse(p.LineWeight) * sx * factor)+";";
                    }

                    if (p.FillColor != null && !p.FillColor.Contains("%"))
                    {
                        fill = "fill:#" + p.FillColor.Substring(p.FillColor.Length - 6) +";" ;
                    }



                    // Runs once per parameter entry: literal colours and widths are reassigned on
                    // every pass, parameter references take the value whose key matches, and a
                    // path without FillColor gets fill:none. With an empty table the loop doesn't
                    // run and the literal values set above stand.
                    foreach (KeyValuePair<string, string> kvp in dict)
                    {
                        //ANGLE
                        if (simple.PointUsage != null && simple.PointUsage.Angle != null)
                        {
                            // The angle reference names a parameter whose value becomes the
                            // rotation that CompleteSVGSymbolFile writes as ANGLE.
                            if (kvp.Key == simple.Name + "_" + simple.PointUsage.Angle.Replace("%", ""))
                                rotation = kvp.Value;
                        }


                        //STROKE
                        if (p.LineColor != null)
                        {
                            if (p.LineColor.Contains("%")){

                                if (kvp.Key == simple.Name + "_" + p.LineColor.Replace("%", ""))
                                    style = "stroke:#" + kvp.Value.Substring(kvp.Value.Length - 6) +";";
                            
                            }
                            else
                            {
                                style = "stroke:#" + p.LineColor.Substring(p.LineColor.Length - 6) +";";
                            
                            }
                        }

                        //LINEWEIGHT
                        if (p.LineWeight != null)
                        {
                            if (p.LineWeight.Contains("%"))
                            {

                                if (kvp.Key == simple.Name + "_" + p.LineWeight.Replace("%", ""))
                                {
                                    // A zero or empty weight falls back to one unit, still scaled
                                    // by sx and factor.
                                    if(kvp.Value == "0.0" || kvp.Value == "0" || kvp.Value == "")
                                        content_path_param = "stroke-width:" + (1 * sx * factor) + ";";
                                    else
                                        content_path_param = "stroke-width:" + (Double.Parse(kvp.Value) * sx * factor) + ";";
                                }
                            }
                            else
                            {
                                // A literal weight is replaced here by the scale alone: with sx 20
                                // the stroke width becomes 200, and with sx at most 1 it is 1.
                                if(sx > 1)
                                    content_path_param = "stroke-width:" + (sx * factor) + ";";
                                else
                                    content_path_param = "stroke-width:" + (1) + ";";
                            }
                        }

                        //FillColor
                        if (p.FillColor != null)
                        {
                            if (p.FillColor.Contains("%"))
                            {

                                if (kvp.Key == simple.Name + "_" + p.FillColor.Replace("%", ""))
                                    fill = "fill:#" + kvp.Value.Substring(kvp.Value.Length - 6) + ";";

                            }
                            else
                            {
                                fill = "fill:#" + p.FillColor.Substring(p.FillColor.Length - 6) + ";";

                            }
                        }
                        else
                        {
                            fill = "fill:none;";
                        }
                           


                    }

                    // The negative y scale mirrors the path vertically inside the SVG.
                    scale = "scale("+ sx + "," + -sy + ")";

                    // Turns the negative offset into a positive one in scaled units. Example: a
                    // path 4 wide gives x = -3 from ComputeTranslation; with sx 20 it becomes 60,
                    // and CompleteSVGSymbolFile then uses 120 as the viewBox width.
                    x = -x * sx;
                    y = -y * sy;
                    // The style attribute lists fill, width and stroke in that order; parts never
                    // set contribute nothing.
                    string pattern = "\t\t<path transform=\"" + scale + "\" style=\"" + fill + content_path_param + style + "\" d=\"" + path + "\" />\n";

                    output = output + pattern;




                }
                else if (g is Text)
                {
                    // A text graphic becomes one SVG text element whose style string is assembled
                    // from colour, height and font, each either literal or looked up through a
                    // %NAME% reference.
                    Text t = (Text)g;
                    string scale_pattern = "style=\"";
                    string text = "";
                    try
                    {
                        // As with paths, the loop runs once per parameter entry, so literal
                        // attributes are appended once for each entry and nothing is appended,
                        // content included, when the table is empty.
                        foreach (KeyValuePair<string, string> kvp in dict)
                        {
                            if (t.TextColor != null)
                            {
                                if (t.TextColor.Contains("%"))
                                {

                                    if (kvp.Key == simple.Name + "_" + t.TextColor.Replace("%", ""))
                                        scale_pattern = scale_pattern + " fill=#" + kvp.Value.Substring(kvp.Value.Length - 6) + ";";

                                }
                                else
                                {
                                    scale_pattern = scale_pattern + " fill=#" + t.TextColor.Substring(t.TextColor.Length - 6) + ";";

                                }
                            }
                            if (t.Height != null)
                            {
                                if (t.Height.Contains("%"))
                                {
                                    if (kvp.Key == simple.Name + "_" + t.Height.Replace("%", ""))
                                        scale_pattern = scale_pattern + " font-size=" + kvp.Value + ";";
                                }
                                else
                                {
                                    scale_pattern = scale_pattern + " font-size=" + t.Height + ";";
                                }
                            }
                            if (t.FontName != null)
                            {
                                if (t.FontName.Contains("%"))
                                {

                                    if (kvp.Key == simple.Name + "_" + t.FontName.Replace("%", ""))
                                        scale_pattern = scale_pattern + " font-family=" + kvp.Value.Replace("'", "") + ";";
                                }
                                else
                                {
                                    scale_pattern = scale_pattern + " font-family=" + t.FontName.Replace("'", "") + ";";
                                }
                            }
                            if (t.Content != null)
                            {
                                if (t.Content.Contains("%"))
                                {
                                    if (kvp.Key == simple.Name + "_" + t.Content.Replace("%", ""))
                                        text = kvp.Value.Replace("'", "");
                                }
                                else
                                {
                                    // Single quotes are removed from the content before it goes
                                    // between the element tags.
                                    text = t.Content.Replace("'", "");
                                }
                            }
                        }
                        scale_pattern += "\"";
                    }
                    catch (Exception ex)
                    {
                        // A failure, such as a colour value shorter than six characters, is
                        // reported by stack trace only, and the text element is still written with
                        // whatever was built.
                        ed.WriteMessage(ex.StackTrace);
                    }


                    // The text is anchored at its middle, 20 units below the origin;
                    // CompleteSVGTextFile sizes the viewBox around it.
                    string pattern = "\t\t<text text-anchor=\"middle\" x=\"0\" y=\"20\" " + scale_pattern + ">" + text + "</text>\n";
                    output = output + pattern;
                }
            }
            return output;
        }
        /// <summary>
        /// Writes a hatch fill for an area symbol: the preset symbol text goes to the symbol set,
        /// and a STYLE block holding the preset style text goes to the layer file.
        /// </summary>
        private void BuildPresetSymbol(SimpleSymbolDefinition simple, SymbolInstance symbol, string layername)
        {

            string symboltype = "";
            string styletype = "";

            // Names not in the table fall back to its first entry; with the table as
            // initializeHatchTable leaves it, that entry is ANSI31, so every area symbol gets the
            // ANSI31 hatch.
            if (hatchTable.ContainsKey(simple.Name))
            {
                symboltype = hatchTable[simple.Name].symbol;
                styletype = hatchTable[simple.Name].style;
            }
            else
            {
                //default
                var h = hatchTable.GetEnumerator();
                if (h.MoveNext())
                {
                    var kvp = h.Current;
                    Hatch t = kvp.Value;
                    symboltype = t.symbol;
                    styletype = t.style;
                }
            }
            Dictionary<string, string> dict = GetParamTable(simple, symbol);
            //aggiunge la parte simbolo nel file simboli
            symbolfile.WriteLine("\tSYMBOL");
            symbolfile.Write(symboltype);
            symbolfile.WriteLine("\tEND #SYMBOL");
            layerfile.WriteLine("\t\tSTYLE");
            foreach (GraphicBase g in simple.Graphics)
            {
                if (g is Path)
                {
                    Path p = (Path)g;

                    // Only a parameterised line colour with a value in the table is written as
                    // COLOR; a literal line colour writes no COLOR line here.
                    if (p.LineColor != null && p.LineColor.Contains("%"))
                        if (dict.Keys.Contains(simple.Name + "_" + p.LineColor.Replace("%", "")))
                            layerfile.WriteLine("\t\t\tCOLOR " + ParseColor(dict[simple.Name + "_" + p.LineColor.Replace("%", "")]));
                }
            }

            layerfile.WriteLine(styletype);
            layerfile.WriteLine("\t\tEND #STYLE");

        }
        /// <summary>
        /// Opens a SYMBOL block in the symbol set and a STYLE block in the layer file and creates
        /// the SVG file the symbol points to; CompleteSVGSymbolFile or CompleteSVGTextFile must
        /// follow to close all three.
        /// </summary>
        private StreamWriter BuildSVGHeader(string projectPath, string nameComplete)
        {
            this.symbolfile.WriteLine("\tSYMBOL");
            this.layerfile.WriteLine("\t\tSTYLE");

            // The SVG file sits in the output folder and is named after the symbol, so the IMAGE
            // path below resolves next to the symbol set.
            StreamWriter svg = new StreamWriter(projectPath + nameComplete + ".svg", false);

            this.layerfile.WriteLine("\t\t\tSYMBOL " + '"' + nameComplete + '"');
            this.symbolfile.WriteLine("\t\tNAME " + '"' + nameComplete + '"');
            this.symbolfile.WriteLine("\t\tTYPE " + "svg");
            this.symbolfile.WriteLine("\t\tIMAGE " + '"' + nameComplete + ".svg" + '"');
            // Anchor 0.5 0.5 places the image's centre on the feature point.
            this.symbolfile.WriteLine("\t\tANCHORPOINT" + " " + "0.5" + " " + "0.5");

            return svg;
        }
        /// <summary>
        /// Finishes a point symbol: writes SIZE, wraps the SVG fragment in a document whose viewBox
        /// is twice the offset in each direction, and closes the SVG file and both open blocks.
        /// Example: x 60 and y 45 give viewBox 0 0 120 90 and translate(60,45), so the symbol's
        /// origin lands at the centre.
        /// </summary>
        private void CompleteSVGSymbolFile(StreamWriter svgfile, string sym, double x, double y, double scale, string rotation)
        {
            double r = 0;

            layerfile.WriteLine("\t\t\tSIZE " + scale);
            svgfile.Write(@"<svg xmlns=""http://www.w3.org/2000/svg"" version=""1.1"" viewBox=""" + 0 + " " + 0 + " " + x * 2 + " " + y * 2 + @"""");
            svgfile.WriteLine(@" preserveAspectRatio=""xMidYMid"">");
            svgfile.WriteLine("\t<g transform=\"translate(" + x +","+ y+")\">");
            svgfile.Write(sym);
            svgfile.WriteLine("\t</g>");
            svgfile.WriteLine(@"</svg>");
            svgfile.Close();

            // A numeric rotation becomes ANGLE; anything else, including an empty string, is
            // written as a commented-out line.
            if (double.TryParse(rotation, out r))
                this.layerfile.WriteLine("\t\tANGLE " + rotation);
            else
                this.layerfile.WriteLine("\t\t#ANGLE " + rotation);

            this.symbolfile.WriteLine("\tEND #SYMBOL");
            this.layerfile.WriteLine("\t\tEND #STYLE");
        }
        /// <summary>
        /// Finishes a text symbol. Without a font size the width unit stays 100; with one, SIZE is
        /// the font size times 30 and the unit is the text's length. Example: text AB with
        /// font-size=2 writes SIZE 60 and viewBox -12 11 24 11.
        /// </summary>
        private void CompleteSVGTextFile(StreamWriter svgfile, string sym, double x, double y)
        {

            int size = 100;
            if (sym.Contains("font-size="))
            {
                // The first match finds the font-size entry and the second pulls its number out of
                // it.
                string pattern = "font-size=" + "[-+]?([\\d]*\\.\\d+|\\d+)";
                Match match = System.Text.RegularExpressions.Regex.Match(sym, pattern);

                string pattern1 = "[-+]?([\\d]*\\.\\d+|\\d+)";
                match = Regex.Match(match.Value, pattern1);
                layerfile.WriteLine("\t\t\tSIZE " + (double.Parse(match.Value) * 30));
                // The first run of characters between a closing angle bracket and the next opening
                // one is the element's content; its match minus the two brackets gives the
                // character count.
                string pattern_text = ">([^<]*)<";
                Match match_text = System.Text.RegularExpressions.Regex.Match(sym, pattern_text);
                size = match_text.Value.Length - 2;
            }
            svgfile.Write(@"<svg xmlns=""http://www.w3.org/2000/svg"" version=""1.1"" viewBox=""" + (-size * 6) + " " + 11 + " " + size * 6 * 2 + " " + 11 + @"""");
            svgfile.WriteLine(@" preserveAspectRatio=""xMidYMid"">");
            svgfile.Write(sym);
            svgfile.WriteLine(@"</svg>");
            svgfile.Close();
            this.symbolfile.WriteLine("\tEND #SYMBOL");
            this.layerfile.WriteLine("\t\tEND #STYLE");
        }
        //aggiunge un simbolo
        //projectPath(string): percordo di esportazione
        //symbol (SymbolInstance): definizione del simbolo
        //layername (string): nome del layer
        private void BuildSymbol(string projectPath, SymbolInstance symbol, string layername)
        {
            // Builds one symbol instance. Point symbols become SVG images and return early; area
            // symbols not named SOLID first get a preset hatch style; and every non-point symbol
            // then goes through BuildSimpleSymbol, so a polygon can end up with both a hatch STYLE
            // and a vector STYLE.
            StreamWriter svg = null;
            string namesym = "";
            // The shared counter gives each SVG symbol a distinct number within one export.
            int countersymbol = counter++;
            string pre = "";
            // The prefix P_, L_ or A_ separates symbol names by geometry context; Unspecified adds
            // none.
            switch (symbol.GeometryContext)
            {
                case GeometryContextType.Point:
                    pre = "P_";
                    break;
                case GeometryContextType.LineString:
                    pre = "L_";
                    break;
                case GeometryContextType.Polygon:
                    pre = "A_";
                    break;
                case GeometryContextType.Unspecified:
                    break;
            }
            //definizione o angolo di rotazione
            string angle = "";
            if (symbol.GeometryContext == GeometryContextType.Point)
            {

                //for symbol center 
                double x = 0;
                double y = 0;

                //definizioni di scala
                double factorscale = 0;

                //definizione del content del layer
                string content = "";

                if (symbol.Item is SimpleSymbolDefinition)
                {
                    SimpleSymbolDefinition simple = (SimpleSymbolDefinition)(symbol.Item);
                    // Example: feature Schema:Roads, symbol Pin and counter 0 give
                    // P_Schema:Roads_Pin_0, cleaned to P_Schema_Roads_Pin_0 so it can serve as a
                    // file name.
                    namesym = pre + layername + "_" + simple.Name + "_" + countersymbol;
                    namesym = namesym.Replace(":", "_").Replace(" ", "_");
                    svg = BuildSVGHeader(projectPath, namesym);
                    content = BuildSVGSymbol(simple, symbol, layername, out x, out y, out angle);
                }
                else if (symbol.Item is CompoundSymbolDefinition)
                {
                    CompoundSymbolDefinition compound = (CompoundSymbolDefinition)(symbol.Item);
                    namesym = pre + layername + "_" + compound.Name + "_" + countersymbol;
                    namesym = namesym.Replace(":", "_").Replace(" ", "_");
                    svg = BuildSVGHeader(projectPath, namesym);
                    x = 0;
                    y = 0;
                    // Each simple part of a compound goes into the same SVG; x and y keep the
                    // largest offsets, so the viewBox fits the widest part.
                    foreach (SimpleSymbol simpleSym in compound.SimpleSymbol)
                    {

                        if (simpleSym.Item is SimpleSymbolDefinition)
                        {
                            double xn = 0;
                            double yn = 0;
                            content += BuildSVGSymbol((SimpleSymbolDefinition)(simpleSym.Item), symbol, layername, out xn, out yn, out angle) + "\n";
                            if (xn > x) x = xn;
                            if (yn > y) y = yn;
                        }
                    }
                }
                // A non-positive height offset copies the width, and with both zero a 50 by 50
                // offset is used, so a path without extent still gets a viewBox of some size.
                if (y <= 0)
                    y = x;

                if (x == 0 && y == 0)
                {
                    x = 50;
                    y = 50;
                }


                // SIZE is derived from the width offset: x / 2400 in mapping units, otherwise x /
                // 10. Example: x 60 gives 0.025 or 6.
                if (symbol.SizeContext == SizeContextType.MappingUnits)
                {
                    factorscale = x / 2400;//CALCOLATO IN esadecimali
                }
                else
                {
                    factorscale = x / 10;
                }

                //controllo se il contenuto è testo o no
                if (!content.Contains("text") || content.Contains("path"))
                {
                    CompleteSVGSymbolFile(svg, content, x, y, factorscale, angle);
                }
                else
                {
                    CompleteSVGTextFile(svg, content, x, y);
                }
                // Point symbols stop here and don't reach the vector symbol path below.
                return;
            }
            else if (symbol.GeometryContext == GeometryContextType.Polygon)
            {
                string nametheme = "";
                if (symbol.Item is SimpleSymbolDefinition)
                {
                    SimpleSymbolDefinition simple = (SimpleSymbolDefinition)(symbol.Item);
                    nametheme = simple.Name;
                    // Only area usage with a name not containing SOLID gets a hatch; for compounds
                    // the compound's own name is tested, and each simple part then gets its own
                    // preset STYLE.
                    if (symbol.UsageContext == UsageContextType.Area && !nametheme.Contains("SOLID"))
                        BuildPresetSymbol(simple, symbol, layername);

                }
                else if (symbol.Item is CompoundSymbolDefinition)
                {
                    CompoundSymbolDefinition compound = (CompoundSymbolDefinition)(symbol.Item);
                    nametheme = compound.Name;
                    foreach (SimpleSymbol simpleSym in compound.SimpleSymbol)
                    {
                        if (simpleSym.Item is SimpleSymbolDefinition)
                        {
                            SimpleSymbolDefinition simple = (SimpleSymbolDefinition)(simpleSym.Item);
                            if (symbol.UsageContext == UsageContextType.Area && !nametheme.Contains("SOLID"))
                                BuildPresetSymbol(simple, symbol, layername);
                        }
                    }
                }

            }
            //voce fondamentale
            if (symbol.Item is SimpleSymbolDefinition)
            {
                // Line and polygon symbols, hatched or not, are also written as vector symbols
                // here.
                SimpleSymbolDefinition simple = (SimpleSymbolDefinition)(symbol.Item);
                BuildSimpleSymbol(simple, symbol, layername);
            }
            else if (symbol.Item is CompoundSymbolDefinition)
            {
                CompoundSymbolDefinition compound = (CompoundSymbolDefinition)(symbol.Item);
                foreach (SimpleSymbol simpleSym in compound.SimpleSymbol)
                {
                    if (simpleSym.Item is SimpleSymbolDefinition)
                        BuildSimpleSymbol((SimpleSymbolDefinition)(simpleSym.Item), symbol, layername);
                }
            }

        }

        //costruisce il simbolo semplice
        //symbol (SymbolInstance): definizione del simbolo
        //layername (string): nome del layer
        private void BuildSimpleSymbol(SimpleSymbolDefinition simple, SymbolInstance symbol, string layername)
        {

            // Writes a vector SYMBOL into the symbol set and a STYLE into the layer file for one
            // simple symbol. The first line string of its paths supplies the POINTS, and the
            // layer's kind decides whether the style gets a SIZE, a dash PATTERN or colours.
            Dictionary<string, string> dict = GetParamTable(simple, symbol);

            //conterrà la stringa del simbolo
            string symboltxt = "";

            double sx = 1;
            double sy = 1;
            //definizione del prefisso nel nome del simbolo sulla base della geometria
            string pre = "";
            switch (symbol.GeometryContext)
            {
                case GeometryContextType.Point:
                    pre = "P_";
                    break;
                case GeometryContextType.LineString:
                    pre = "L_";
                    break;
                case GeometryContextType.Polygon:
                    pre = "A_";
                    break;
                case GeometryContextType.Unspecified:
                    break;
            }


            symbolfile.WriteLine("\tSYMBOL");
            // The name is neither numbered nor cleaned, so the same symbol in several scale ranges
            // writes several SYMBOL blocks under one name.
            symboltxt = pre + layername + "_" + simple.Name;

            symbolfile.WriteLine("\t\tNAME \"" + symboltxt + "\"");
            this.layerfile.WriteLine("\t\tSTYLE");


            //flag sulla presenza di testo
            bool isSimple = true;
            // isSimple turns false for point layers and unknown kinds, which makes the STYLE
            // reference the symbol by name; isSolidMake lets only the first line string become the
            // symbol's POINTS and SIZE.
            bool isSolidMake = true;

            foreach (GraphicBase g in simple.Graphics)
            {
                if (g is Path)
                {
                    Path p = (Path)g;

                    // GetListGeom returns one curve string per arc and, last, a line string
                    // through each command's end point.
                    foreach (MgGeometry comp in GetListGeom(p.Geometry))
                    {
                        // An arc's curve string adds nothing: the path's line string holds its points.
                        if (!(comp is MgLineString))
                            continue;
                        sx = 1;
                        sy = 1;


                        // Here the scale values are used as read, without factor.
                        foreach (KeyValuePair<string, string> kvp in dict)
                        {

                            if (kvp.Key.Contains("ScaleX") && kvp.Key.Contains(simple.Name))
                                sx = Double.Parse(kvp.Value);

                            if (kvp.Key.Contains("ScaleY") && kvp.Key.Contains(simple.Name))
                                sy = Double.Parse(kvp.Value);

                        }


                        //aggiunta le info sul tipo di simbolo da definire, control se punto (svg), lineair (pattern), areale (symbol)
                        switch (this.layertype)
                        {
                            case 1:
                                isSimple = false;
                                if (isSolidMake)
                                    this.layerfile.Write("\t\t\tSIZE " + sx + "\n");
                                break;
                            case 3:
                                if (symbol.UsageContext == UsageContextType.Line)
                                    this.layerfile.Write("\t\t\tPATTERN " + GetPatternFromGeometry(comp, sx, sy, Double.Parse(simple.LineUsage.Repeat)) + "END\n");
                                break;
                            case 2:
                                this.layerfile.Write("\t\t\tPATTERN " + GetPatternFromGeometry(comp, sx, sy, Double.Parse(simple.LineUsage.Repeat)) + "END\n");
                                break;
                            default:
                                isSimple = false;
                                break;
                        }

                        if (isSolidMake)
                        {
                            isSolidMake = false;
                            // The first line string becomes the symbol's TYPE vector and POINTS.
                            symbolfile.Write(ParseGeometry(comp));
                        }

                    }

                    //scrive le proprietà del simbolo attraverso parametri o statiche
                    foreach (KeyValuePair<string, string> kvp in dict)
                    {

                        //PATH CONTENT VALUES
                        if (p.LineColor != null)
                        {
                            if (p.LineColor.Contains("%"))
                            {
                                if (kvp.Key == simple.Name + "_" + p.LineColor.Replace("%", ""))
                                {
                                    // The line colour is COLOR on lines but OUTLINECOLOR on
                                    // polygons and points, where COLOR is left to the fill colour.
                                    switch (layertype)
                                    {
                                        case 2:
                                            layerfile.WriteLine("\t\t\tCOLOR " + ParseColor(kvp.Value));
                                            break;
                                        case 3:
                                            layerfile.WriteLine("\t\t\tOUTLINECOLOR " + ParseColor(kvp.Value));
                                            break;
                                        case 1:
                                            layerfile.WriteLine("\t\t\tOUTLINECOLOR " + ParseColor(kvp.Value));
                                            break;
                                    }
                                }
                            }
                            else
                            {
                                switch (layertype)
                                {
                                    case 2:
                                        layerfile.WriteLine("\t\t\tCOLOR " + ParseColor(p.LineColor));
                                        break;
                                    case 3:
                                        layerfile.WriteLine("\t\t\tOUTLINECOLOR " + ParseColor(p.LineColor));
                                        break;
                                    case 1:
                                        layerfile.WriteLine("\t\t\tOUTLINECOLOR " + ParseColor(p.LineColor));
                                        break;
                                }
                            }
                        }

                        if (p.FillColor != null)
                        {
                            if (p.FillColor.Contains("%"))
                            {
                                if (kvp.Key == simple.Name + "_" + p.FillColor.Replace("%", ""))
                                {
                                    switch (layertype)
                                    {
                                        case 2:
                                            layerfile.WriteLine("\t\t\tCOLOR " + ParseColor(kvp.Value));
                                            break;
                                        case 3:
                                            layerfile.WriteLine("\t\t\tCOLOR " + ParseColor(kvp.Value));
                                            break;
                                        case 1:
                                            layerfile.WriteLine("\t\t\tCOLOR " + ParseColor(kvp.Value));
                                            // A fill on a point symbol also marks the vector
                                            // symbol FILLED in the symbol set.
                                            symbolfile.WriteLine("\t\tFILLED true");
                                            break;
                                    }


                                }

                            }
                            else
                            {
                                switch (layertype)
                                {
                                    case 2:
                                        layerfile.WriteLine("\t\t\tCOLOR " + ParseColor(p.FillColor));
                                        break;
                                    case 3:
                                        layerfile.WriteLine("\t\t\tCOLOR " + ParseColor(p.FillColor));
                                        break;
                                    case 1:
                                        layerfile.WriteLine("\t\t\tCOLOR " + ParseColor(p.FillColor));
                                        symbolfile.WriteLine("\t\tFILLED true");
                                        break;
                                }


                            }

                        }

                        // Widths come only from a parameterised line weight; a literal weight
                        // writes no WIDTH.
                        if (p.LineWeight != null)
                        {
                            if (p.LineWeight.Contains("%"))
                            {
                                if (kvp.Key == simple.Name + "_" + p.LineWeight.Replace("%", ""))
                                {
                                    if (double.Parse(kvp.Value) > 0)
                                    {
                                        // In mapping units the value is divided by 1000 and
                                        // multiplied by 3.28, so 500 gives 1.64; otherwise it is
                                        // written as read, and zero or negative gives WIDTH 1.
                                        if (symbol.SizeContext == SizeContextType.MappingUnits)
                                            this.layerfile.WriteLine("\t\t\tWIDTH " + (double.Parse(kvp.Value) / 1000 * 3.28));
                                        else
                                            this.layerfile.WriteLine("\t\t\tWIDTH " + kvp.Value);
                                    }
                                    else
                                    {
                                        this.layerfile.WriteLine("\t\t\tWIDTH 1");
                                    }
                                }

                            }
                        }

                    }

                }
            }





            //aggiunge simbolo nei layer
            if (!isSimple)
                this.layerfile.WriteLine("\t\t\tSYMBOL " + '"' + symboltxt + '"');

            // Both blocks close here whatever the layer kind, so SYMBOL and STYLE stay paired.
            symbolfile.WriteLine("\tEND #SYMBOL");
            this.layerfile.WriteLine("\t\tEND #STYLE");
        }

        //restituisce il pattern con le distanze che occorrono a disegnare la geometria in ingressa
        private string GetPatternFromGeometry(MgGeometry comp, double scale_x, double scale_y, double end)
        {
            //non c'è un fattore di scala tra metri foglio e metri geografici e non
            //c'entra la scala del layer
            double factorscale = 5;
            string output = " ";

            // Builds a MapServer PATTERN list of dash and gap lengths from the X coordinates of a
            // line string; Y values are not used.
            MgCoordinateIterator t = ((MgLineString)comp).GetCoordinates();
            List<MgCoordinate> cord = new List<MgCoordinate>();
            //step che mi a parare da un istanza di geometria l'elenco 
            //delle mgcoordinates, che mi consntente in seguito di esplorare le varie
            //coordinate
            while (t.MoveNext())
            {
                // The coordinates are copied into a list so the loop below can index neighbours.
                cord.Add(t.GetCurrent());
            }


            //calcolo la lunghezza totale delle geometrie e calcolo la lunghezza occorrente alla
            //generazione del simbolo (serie di valori che descrive tratto su spazio su tratto su spazio necesario
            //a racchiudere tutto il perimetro delle geometrie
            int i = 0;
            double desp = 0;
            double asp = 0;
            // Each pass reads a dash from points i and i+1, advances i by 2 and reads the gap from
            // point i-1 to i+1, so with the loop's own increment it moves three points at a time.
            // The last gap runs from the last dash end to the repeat length. Example: X values 0
            // and 2, scale 1, repeat 4 give dash (2-0)*5 = 10 and gap (4-2)*5 = 10, written as
            // 10.00 10.00.
            for (; i + 1 < cord.Count; i++)
            {
                desp = (cord[i + 1].GetX() - cord[i].GetX()) * scale_x * factorscale;
                i = i + 2;
                if (i + 1 < cord.Count)
                {
                    asp = (cord[i + 1].GetX() - cord[i - 1].GetX()) * scale_x * factorscale;
                }
                else
                {
                    asp = (end - cord[i - 1].GetX() * scale_x) * factorscale;
                }

                output += String.Format("{0:F} {1:F} ", desp, asp);

            }

            return output;
        }

        //invia la geometria al simbolo
        private string ParseGeometry(MgGeometry comp)
        {
            // Writes a line string as a TYPE vector symbol with one POINTS line per coordinate,
            // with y kept as is rather than negated as in the string overload; any other geometry
            // gives an empty string. The -99,-99 separators from GetListGeom pass through as
            // written.
            string output = "";
            if (comp is MgLineString)
            {
                output += "\t\tTYPE vector\n";
                output += "\t\tPOINTS\n";

                MgLineString a = (MgLineString)comp;
                MgCoordinateIterator t = a.GetCoordinates();
                while (t.MoveNext())
                {
                    MgCoordinate b = t.GetCurrent();
                    output += String.Format("\t\t\t{0:F} {1:F}\n", b.GetX(), b.GetY());
                }
                output += "\t\tEND # POINTS\n";

            }

            return output;
        }

        /// <summary>
        /// Parses a symbol path string into geometries: each arc becomes a one-segment curve
        /// string, and every command, arcs included, appends its end point to one line string added
        /// last. A move after the first point inserts a -99,-99 coordinate first. Example: M 0,0 L
        /// 10,0 M 20,0 L 20,5 gives the points 0,0 10,0 -99,-99 20,0 20,5.
        /// </summary>
        private List<MgGeometry> GetListGeom(string geom)
        {
            //gestione di geometrie esterne all'oggetto geometria
            int end = geom.Length;
            int i = 0;
            int j = 0;

            //for computing bbox
            double x0 = 0;
            double y0 = 0;
            double fmx = 0;
            double fmy = 0;
            double cur_x = 0;
            double cur_y = 0;
            char[] delimiterChars = { 'm', 'M', 'l', 'L', 'H', 'h', 'V', 'v', 'A', 'a', 'z', 'Z' };
            MgGeometryFactory gf = new MgGeometryFactory();
            MgGeometry comp;
            MgCoordinate c;
            MgCurveSegment seg;
            MgCurveSegmentCollection scol;
            List<MgGeometry> l = new List<MgGeometry>();
            MgCoordinateCollection collectCordinates = new MgCoordinateCollection();
            //scorrimento delle parentesi
            while (i < end)
            {

                //cerca dalla posione corrente ( per evitare di computare la a e la z anti orarie)
                //cicla su tutti caratteri m e chiude)
                j = geom.IndexOfAny(delimiterChars, i + 1);

                if (j == -1)
                {
                    j = end;
                }

                double x, y, rx, ry, phi, largeFlag, sweepFlag;
                switch (geom[i])
                {
                    //'A a' vuol dire arco
                    //nella grammatica svg l'arco è o una 'A' o una 'a'
                    case 'A':
                        //sweep-flag 
                        //Arc sweep flag (needs to be either  0, or 1)
                        GetSevenNumbers(geom.Substring(i, j - i), out rx, out ry, out phi, out largeFlag, out sweepFlag, out x, out y);
                        // The arc runs from the current point to its end point, with the radii
                        // passed as the third coordinate.
                        seg = gf.CreateArcSegment(gf.CreateCoordinateXY(x0, y0), gf.CreateCoordinateXY(x, y), gf.CreateCoordinateXY(rx, ry));
                        scol = new MgCurveSegmentCollection();
                        scol.Add(seg);
                        comp = gf.CreateCurveString(scol);
                        l.Add(comp);
                        x0 = x;
                        y0 = y;
                        break;
                    // H and V set the pen's coordinate directly; h and v add to it.
                    case 'H':
                        GetOneNumber(geom.Substring(i, j - i), out x);
                        x0 = x;
                        break;
                    case 'h':
                        //h defines a horizontal line in the current path.
                        //h x+

                        //x+ is a destination x-axis coordinate value.
                        //value of the x-axis coordinate must be a floating-point number. 
                        //You must also supply either the absolute partner command (X or x). 
                        //If you supply the absolute command, x is an absolute value;
                        // if you supply the relative command, x is an offset.

                        GetOneNumber(geom.Substring(i, j - i), out x);
                        cur_x = x;
                        cur_x = x0 + cur_x;
                        x0 = cur_x;
                        break;
                    case 'V':

                        //V defines a vertical line in the current path.
                        //V y+

                        //y+ is a destination y-axis coordinate value. 
                        //value of the y-axis coordinate must be a floating-point number. 
                        //You must not supply either the absolute partner command (Y or y), 
                        //nor supply y. The argument, y, must be an absolute value. 
                        //You cannot use relative values.

                        GetOneNumber(geom.Substring(i, j - i), out y);
                        cur_y = y;
                        y0 = cur_y;
                        break;
                    case 'v':
                        //v defines a vertical line in the current path.
                        //v y+

                        //y+ is a destination y-axis coordinate value.
                        //The value of the y-axis coordinate must be a floating-point number. 
                        //You must also supply either the absolute partner command (Y or y). 
                        //If you supply the absolute command, y is an absolute value; 
                        //if you supply the relative command, y is an offset.
                        GetOneNumber(geom.Substring(i, j - i), out y);
                        cur_y = y;
                        cur_y = y0 + cur_y;
                        y0 = cur_y;
                        break;
                    case 'm':
                        GetTwoNumbers(geom.Substring(i, j - i), out x, out y);
                        x0 = x;
                        y0 = y;
                        fmx = x0;
                        fmy = y0;
                        // No separator before the first point, so the line string doesn't start
                        // with -99,-99.
                        if (collectCordinates.Count == 0)
                            break;

                        c = gf.CreateCoordinateXY(-99, -99);
                        collectCordinates.Add(c);
                        break;
                    case 'M':
                        GetTwoNumbers(geom.Substring(i, j - i), out x, out y);
                        x0 = x;
                        y0 = y;
                        fmx = x0;
                        fmy = y0;

                        if (collectCordinates.Count == 0)
                            break;

                        c = gf.CreateCoordinateXY(-99, -99);
                        collectCordinates.Add(c);
                        break;
                    case 'l':
                        GetTwoNumbers(geom.Substring(i, j - i), out x, out y);
                        cur_x = x;
                        cur_y = y;
                        cur_x = cur_x + x0;
                        cur_y = cur_y + y0;
                        x0 = cur_x;
                        y0 = cur_y;
                        break;
                    case 'L':
                        GetTwoNumbers(geom.Substring(i, j - i), out x, out y);
                        cur_x = x;
                        cur_y = y;
                        x0 = cur_x;
                        y0 = cur_y;
                        break;
                    case 'a':
                        GetSevenNumbers(geom.Substring(i, j - i), out rx, out ry, out phi, out largeFlag, out sweepFlag, out x, out y);
                        seg = gf.CreateArcSegment(gf.CreateCoordinateXY(x0, y0), gf.CreateCoordinateXY(x0 + x, y0 + y), gf.CreateCoordinateXY(x0 + rx, y0 + ry));
                        scol = new MgCurveSegmentCollection();
                        scol.Add(seg);
                        comp = gf.CreateCurveString(scol);
                        l.Add(comp);
                        x0 = x + x0;
                        y0 = y + y0;
                        break;
                    case 'z':
                    case 'Z':
                        x0 = cur_x = fmx;
                        y0 = cur_y = fmy;
                        break;
                    // Any other character leaves the pen where it is, yet the point below is still
                    // appended; a path starting with a non-command character therefore begins at
                    // 0,0.
                    default:
                        break;
                }

                // One coordinate per command: the pen position after it.
                c = gf.CreateCoordinateXY(x0, y0);
                collectCordinates.Add(c);
                //creo la linestring
                i = j;
            }

            // The line string goes after the arcs, so callers find it last in the list.
            comp = gf.CreateLineString(collectCordinates);
            l.Add(comp);
            return l;
        }

        private void ComputeTranslation(string geom, ref double x, ref double y)
        {
            // Computes a path's bounding box and turns it into the offset that centres the path:
            // minus half the width and height, times 1.5. The box starts at 0,0, so it always
            // contains the origin, and arcs add their exact extents through EllpArcBBox. Example:
            // M 0,0 L 4,0 L 4,2 gives a 4 by 2 box and, with x and y coming in at 0, returns x -3
            // and y -1.5.
            int end = geom.Length;
            int i = 0;
            int j = 0;

            //for computing bbox
            double x0 = 0;
            double y0 = 0;
            char[] delimiterChars = { 'm', 'M', 'l', 'L', 'H', 'h', 'V', 'v', 'A', 'a', 'z', 'Z' };

            double minx = 0;
            double miny = 0;
            double maxx = 0;
            double maxy = 0;

            bool sweep = false;
            bool largeArc = false;


            double scale = 1.5;

            //scorrimento delle parentesi
            while (i < end)
            {
                j = geom.IndexOfAny(delimiterChars, i + 1);

                if (j == -1)
                {
                    j = end;
                }

                double px, py, rx, ry, phi, largeFlag, sweepFlag;
                switch (geom[i])
                {
                    case 'A':
                        //sweep-flag 
                        //Arc sweep flag (needs to be either  0, or 1)
                        {                           
                            // Absolute arc: the end point is used as read and the pen moves there
                            // after the box is widened.
                            GetSevenNumbers(geom.Substring(i, j - i), out rx, out ry, out phi, out largeFlag, out sweepFlag, out px, out py);
                            double ex = 0;
                            double ey = 0;
                            double sx = 0;
                            double sy = 0;
                            
                            sweep = false;
                            largeArc = false;
                            if (largeFlag == 1)
                                largeArc = true;
                            if (sweepFlag == 1)
                                sweep = true;

                            // Compute the exact bounding box of an arc, even if its center is not known
                            EllpArcBBox(x0, y0, rx, ry, phi, largeArc, sweep, px, py, out ex, out ey, out sx, out sy);
                            
                            // The four-value updateBound takes the arc's minimum and maximum
                            // corners.
                            updateBound(ex, ey, sx, sy, ref minx, ref miny, ref maxx, ref maxy);                       
                            x0 = px;
                            y0 = py;

                        }
                        break;
                    case 'H':
                        GetOneNumber(geom.Substring(i, j - i), out px);
                        x0 = px;
                        updateBound(x0, y0, ref minx, ref miny, ref maxx, ref maxy);
                        break;
                    case 'h':
                        //h defines a horizontal line in the current path.
                        //h x+

                        //x+ is a destination x-axis coordinate value.
                        //value of the x-axis coordinate must be a floating-point number. 
                        //You must also supply either the absolute partner command (X or x). 
                        //If you supply the absolute command, x is an absolute value;
                        // if you supply the relative command, x is an offset.

                        GetOneNumber(geom.Substring(i, j - i), out px);
                        // Relative moves add to the pen before the new point widens the box.
                        x0 = x0 + px;
                        updateBound(x0, y0, ref minx, ref miny, ref maxx, ref maxy);
                        break;
                    case 'V':

                        //V defines a vertical line in the current path.
                        //V y+

                        //y+ is a destination y-axis coordinate value. 
                        //value of the y-axis coordinate must be a floating-point number. 
                        //You must not supply either the absolute partner command (Y or y), 
                        //nor supply y. The argument, y, must be an absolute value. 
                        //You cannot use relative values.

                        GetOneNumber(geom.Substring(i, j - i), out py);
                        y0 = py;
                        updateBound(x0, y0, ref minx, ref miny, ref maxx, ref maxy);
                        break;
                    case 'v':
                        //v defines a vertical line in the current path.
                        //v y+

                        //y+ is a destination y-axis coordinate value.
                        //The value of the y-axis coordinate must be a floating-point number. 
                        //You must also supply either the absolute partner command (Y or y). 
                        //If you supply the absolute command, y is an absolute value; 
                        //if you supply the relative command, y is an offset.
                        GetOneNumber(geom.Substring(i, j - i), out py);
                        y0 = y0 + py;
                        updateBound(x0, y0, ref minx, ref miny, ref maxx, ref maxy);
                        break;
                    case 'm':
                        GetTwoNumbers(geom.Substring(i, j - i), out px, out py);
                        x0 = px;
                        y0 = py;
                        updateBound(x0, y0, ref minx, ref miny, ref maxx, ref maxy);
                        break;
                    case 'M':
                        GetTwoNumbers(geom.Substring(i, j - i), out px, out py);
                        x0 = px;
                        y0 = py;
                        updateBound(x0, y0, ref minx, ref miny, ref maxx, ref maxy);
                        break;
                    case 'l':
                        GetTwoNumbers(geom.Substring(i, j - i), out px, out py);
                        x0 = px + x0;
                        y0 = py + y0;
                        updateBound(x0, y0, ref minx, ref miny, ref maxx, ref maxy);
                        break;
                    case 'L':
                        GetTwoNumbers(geom.Substring(i, j - i), out px, out py);
                        x0 = px;
                        y0 = py;
                        updateBound(x0, y0, ref minx, ref miny, ref maxx, ref maxy);
                        break;
                    case 'a':
                        {
                            GetSevenNumbers(geom.Substring(i, j - i), out rx, out ry, out phi, out largeFlag, out sweepFlag, out px, out py);
                            double ex = 0;
                            double ey = 0;
                            double sx = 0;
                            double sy = 0;

                            sweep = false;
                            largeArc = false;
                            if (largeFlag == 1)
                                largeArc = true;
                            if (sweepFlag == 1)
                                sweep = true;

                            // Relative arc: the end point is offset by the pen position before the
                            // extents are computed.
                            EllpArcBBox(x0, y0, rx, ry, phi, largeArc, sweep, px + x0, py + y0, out ex, out ey, out sx, out sy);


                            updateBound(ex, ey, sx, sy, ref minx, ref miny, ref maxx, ref maxy);
                            x0 = px + x0;
                            y0 = py + y0;
                        }
                        break;
                }
                

                i = j;
            }
            // An incoming value already at or below minus half the extent is kept; anything
            // larger, including a positive offset from an earlier path, is replaced, and either
            // way both values are then scaled by 1.5.
            if (y > -((maxy - miny) / 2))
                y = -((maxy - miny) / 2);

            if (x > -((maxx - minx) / 2))
                x = -((maxx - minx) / 2);

            x = x * scale;
            y = y * scale;
        }

        /// <summary>
        /// Widens the box to include one point.
        /// </summary>
        private void updateBound(double x, double y, ref double minx, ref double miny, ref double maxx, ref double maxy)
        {

            if (x > maxx)
                maxx = x;

            if (x < minx)
                minx = x;

            if (y > maxy)
                maxy = y;

            if (y < miny)
                miny = y;
        }

        /// <summary>
        /// Widens the box by a rectangle given as its minimum corner x1,y1 and maximum corner
        /// x2,y2; each side is compared only with the matching corner.
        /// </summary>
        private void updateBound(double x1, double y1, double x2, double y2, ref double minx, ref double miny, ref double maxx, ref double maxy)
        {

            if (x2 > maxx)
                maxx = x2;

            if (x1 < minx)
                minx = x1;

            if (y2 > maxy)
                maxy = y2;

            if (y1 < miny)
                miny = y1;
        }

        // calcola il bounding box del path (gestisce anche le curve)
        private void GetGeoPar(string geom)
        {
            // Walks a path the same way as GetListGeom, tracking the pen position, the extents of
            // each arc through EllpArcBBox, the lowest pen coordinates seen, and a line string of
            // end points with -99,-99 between subpaths.
            double minx = 0;
            double miny = 0;
            double x2 = 0;
            double y2 = 0;
            int end = geom.Length;
            int i = 0;
            int j = 0;

            double firstminx = 0;
            double firstminy = 0;

            //for computing bbox
            double x0 = 0;
            double y0 = 0;
            double fmx = 0;
            double fmy = 0;
            char[] delimiterChars = { 'm', 'M', 'l', 'L', 'H', 'h', 'V', 'v', 'A', 'a', 'z', 'Z' };

            bool sweep = false;
            bool largeArc = false;

            MgGeometryFactory gf = new MgGeometryFactory();
            MgGeometry comp;
            MgCoordinate c;
            List<MgGeometry> l = new List<MgGeometry>();
            MgCoordinateCollection collectCordinates = new MgCoordinateCollection();

            //scorrimento dei dati svg
            while (i < end)
            {
                //cerca dalla posione corrente ( per evitare di computare la a e la z anti orarie)
                //cicla su tutti caratteri m e chiude)
                j = geom.IndexOfAny(delimiterChars, i + 1);

                if (j == -1)
                {
                    j = end;
                }

                double x, y, rx, ry, phi, largeFlag, sweepFlag;
                switch (geom[i])
                {
                    case 'A':
                        {
                            //sweep-flag 
                            //Arc sweep flag (needs to be either  0, or 1)
                            GetSevenNumbers(geom.Substring(i, j - i), out rx, out ry, out phi, out largeFlag, out sweepFlag, out x, out y);

                            sweep = false;
                            largeArc = false;
                            if (largeFlag == 1)
                                largeArc = true;
                            if (sweepFlag == 1)
                                sweep = true;

                            // Each arc's extents are written into minx, miny, x2 and y2, replacing
                            // those of the previous arc.
                            EllpArcBBox(x0, y0, rx, ry, phi, largeArc, sweep, x, y, out minx, out miny, out x2, out y2);

                            x0 = x;
                            y0 = y;
                        }
                        break;
                    case 'H':
                        GetOneNumber(geom.Substring(i, j - i), out x);
                        x0 = x;
                        break;
                    case 'h':
                        GetOneNumber(geom.Substring(i, j - i), out x);
                        x0 = x + x0;
                        break;
                    case 'V':
                        GetOneNumber(geom.Substring(i, j - i), out y);
                        y0 = y;
                        break;
                    case 'v':
                        GetOneNumber(geom.Substring(i, j - i), out y);
                        y0 = y + y0;
                        break;
                    case 'm':
                    case 'M':
                        GetTwoNumbers(geom.Substring(i, j - i), out x, out y);
                        x0 = x;
                        y0 = y;
                        fmx = x0;
                        fmy = y0;
                        if (collectCordinates.Count == 0)
                            break;

                        c = gf.CreateCoordinateXY(-99, -99);
                        collectCordinates.Add(c);
                        break;
                    case 'l':
                        GetTwoNumbers(geom.Substring(i, j - i), out x, out y);
                        x0 = x + x0;
                        y0 = y + y0;
                        break;
                    case 'L':
                        GetTwoNumbers(geom.Substring(i, j - i), out x, out y);
                        x0 = x;
                        y0 = y;
                        break;
                    case 'a':
                        {
                            GetSevenNumbers(geom.Substring(i, j - i), out rx, out ry, out phi, out largeFlag, out sweepFlag, out x, out y);

                            sweep = false;
                            largeArc = false;
                            if (largeFlag == 1)
                                largeArc = true;
                            if (sweepFlag == 1)
                                sweep = true;

                            EllpArcBBox(x0, y0, rx, ry, phi, largeArc, sweep, x + x0, y + y0, out minx, out miny, out x2, out y2);
      
                            x0 = x + x0;
                            y0 = y + y0;
                        }
                        break;
                    case 'z':
                    case 'Z':
                        x0 = fmx;
                        y0 = fmy;
                        break;
                }

                c = gf.CreateCoordinateXY(x0, y0);
                collectCordinates.Add(c);
                //creo la linestring
                i = j;

                // The lowest pen coordinates start at 0, so they never rise above the origin.
                if (x0 < firstminx) firstminx = x0;
                if (y0 < firstminy) firstminy = y0;
            }
            //anche se messo come collectCordinates, è una linestring
            comp = gf.CreateLineString(collectCordinates);
            comp.Envelope();
            l.Add(comp);
        }

        private double getAngle(double bx, double by)
        {
            // Returns the direction of the vector bx,by as an angle from 0 up to 2π: Acos gives
            // the unsigned angle to the x axis, the sign of by picks the half-plane, and adding 2π
            // before the modulo removes negatives. Examples: 0,1 gives π/2, 0,-1 gives 3π/2, -1,0
            // gives π. A zero vector yields NaN.
            return (2 * Math.PI + (by > 0 ? 1 : -1) * Math.Acos(bx / Math.Sqrt(bx * bx + by * by))) % (2 * Math.PI);
        }
        /// <summary>
        /// Computes the bounding box of an SVG elliptical arc from its end-point form: converts to
        /// centre form, finds the angles at which the full ellipse reaches its extreme x and y,
        /// then replaces each extreme the arc doesn't sweep through by the matching end-point
        /// coordinate. Example: radii 1, rotation 0, from 1,0 to -1,0 with the sweep flag set gives
        /// centre 0,0 and the box x -1 to 1, y 0 to 1.
        /// </summary>
        private void EllpArcBBox(double x1, double y1, double rx, double ry, double phi, bool largeArc, bool sweep, double x2, double y2, out double xmin, out double ymin, out double xmax, out double ymax)
        {

            // Path data gives the x-axis rotation in degrees; it is used in radians below.
            phi = phi / 180 * Math.PI;
            // Negative radii are used by their absolute values.
            if (rx < 0) rx *= -1;
            if (ry < 0) ry *= -1;

            // A zero radius makes the arc a straight segment, so the box is spanned by the two end
            // points.
            if (rx == 0 || ry == 0)
            {
                // Make a line if one of the radius is null
                xmin = (x1 < x2) ? x1 : x2;
                xmax = (x1 > x2) ? x1 : x2;
                ymin = (y1 < y2) ? y1 : y2;
                ymax = (y1 > y2) ? y1 : y2;
                return;
            }
            // Convert endpoint to center parametrization
            double x3 = Math.Cos(phi) * (x1 - x2) / 2 + Math.Sin(phi) * (y1 - y2) / 2;
            // x3,y3 is half the chord from end to start, rotated by -phi into the ellipse's own
            // axes.
            double y3 = -Math.Sin(phi) * (x1 - x2) / 2 + Math.Cos(phi) * (y1 - y2) / 2;
            //http://www.w3.org/TR/SVG/implnote.html#ArcConversionEndpointToCenter
            double c = rx * rx * ry * ry - rx * rx * y3 * y3 - ry * ry * x3 * x3;
            // c is the squared factor that moves the centre off the chord midpoint; a negative
            // value means the radii are too small to reach both end points.
            c /= rx * rx * y3 * y3 + ry * ry * x3 * x3;
            double xphi = 0;
            double ysphi = 0;

            // The radii are scaled up in their ratio until the ellipse just spans the chord, and
            // the centre then stays at the midpoint, since xphi and ysphi remain 0.
            if (c < 0)
            {
                // radd and rady are too small -> use scaling
                double ratio = rx / ry;
                c = y3 * y3 + x3 * x3 / (ratio * ratio);
                if (c < 0)
                {
                    xmin = (x1 < x2) ? x1 : x2;
                    xmax = (x1 > x2) ? x1 : x2;
                    ymin = (y1 < y2) ? y1 : y2;
                    ymax = (y1 > y2) ? y1 : y2;
                    return;
                }
                // radius factor
                ry = Math.Sqrt(c);
                rx = ratio * ry;
            }
            else
            {
                // The sign of the centre offset depends on whether the large-arc and sweep flags
                // agree, choosing between the two ellipses through both points.
                double k = (largeArc == sweep) ? -1 : 1;
                k *= Math.Sqrt(c);

                xphi = k * rx * y3 / ry;
                ysphi = -k * ry * x3 / rx;
            }

            // Rotating the offset back by phi and adding the chord midpoint gives the centre.
            double xcenter = xphi * Math.Cos(phi) - ysphi * Math.Sin(phi) + (x1 + x2) / 2;
            double ycenter = xphi * Math.Sin(phi) + ysphi * Math.Cos(phi) + (y1 + y2) / 2;
            double sx1 = 0;
            double sy1 = 0;
            double sx2 = 0;
            double sy2 = 0;
            double xtmp;
            double ytmp;

            // With no rotation or a half turn the extremes lie on the axes: x at centre ± rx at
            // angles π and 0, y at centre ± ry at 3π/2 and π/2.
            if (phi == 0 || phi == Math.PI)
            {
                xmin = xcenter - rx;
                sx1 = getAngle(-rx, 0);
                xmax = xcenter + rx;
                sx2 = getAngle(rx, 0);

                ymin = ycenter - ry;
                sy1 = getAngle(0, -ry);
                ymax = ycenter + ry;
                sy2 = getAngle(0, ry);
            }
            else if (phi == Math.PI / 2 || phi == 3 * Math.PI / 2)
            {
                // bbox rotated of 90 deg
                xmin = xcenter - ry;
                // A quarter-turn rotation swaps the radii on each axis.
                sx1 = getAngle(-ry, 0);
                xmax = xcenter + ry;
                sx2 = getAngle(ry, 0);

                ymin = ycenter - rx;
                sy1 = getAngle(0, -rx);
                ymax = ycenter + rx;
                sy2 = getAngle(0, rx);
            }
            else
            {
                // For any other rotation, setting the derivative of the rotated x to zero gives
                // two parameter angles π apart; the swap below keeps xmin the smaller of the two
                // points.
                sx1 = (-Math.Atan(ry * Math.Tan(phi) / rx));
                sx2 = (Math.PI - Math.Atan(ry * Math.Tan(phi) / rx));

                xmin = xcenter + rx * Math.Cos(sx1) * Math.Cos(phi) - ry * Math.Sin(sx1) * Math.Sin(phi);
                xmax = xcenter + rx * Math.Cos(sx2) * Math.Cos(phi) - ry * Math.Sin(sx2) * Math.Sin(phi);

                if (xmin > xmax)
                {
                    Swap(ref xmin, ref xmax);
                    Swap(ref sx1, ref sx2);
                }

                ytmp = ycenter + rx * Math.Cos(sx1) * Math.Sin(phi) + ry * Math.Sin(sx1) * Math.Cos(phi);
                // Each parameter angle is replaced by the actual direction from the centre to its
                // extreme point, so it can be compared with the end-point directions below.
                sx1 = getAngle(xmin - xcenter, ytmp - ycenter);
                ytmp = ycenter + rx * Math.Cos(sx2) * Math.Sin(phi) + ry * Math.Sin(sx2) * Math.Cos(phi);
                sx2 = getAngle(xmax - xcenter, ytmp - ycenter);

                // The same derivation for y, with the swap keeping ymin the smaller.
                sy1 = Math.Atan(ry / (Math.Tan(phi) * rx));
                sy2 = (Math.Atan(ry / (Math.Tan(phi) * rx)) + Math.PI);

                ymin = ycenter + rx * Math.Cos(sy1) * Math.Sin(phi) + ry * Math.Sin(sy1) * Math.Cos(phi);
                ymax = ycenter + rx * Math.Cos(sy2) * Math.Sin(phi) + ry * Math.Sin(sy2) * Math.Cos(phi);

                if (ymin > ymax)
                {
                    Swap(ref ymin, ref ymax);
                    Swap(ref sy1, ref sy2);
                }

                xtmp = (xcenter + rx * Math.Cos(sy1) * Math.Cos(phi)) - ry * Math.Sin(sy1) * Math.Sin(phi);
                sy1 = getAngle(xtmp - xcenter, ymin - ycenter);
                xtmp = xcenter + rx * Math.Cos(sy2) * Math.Cos(phi) - ry * Math.Sin(sy2) * Math.Sin(phi);
                sy2 = getAngle(xtmp - xcenter, ymax - ycenter);
            }

            // Cut bounding box according to arc angles
            double sa = getAngle(x1 - xcenter, y1 - ycenter);
            // sa and ea are the directions of the start and end points from the centre; with the
            // sweep flag clear they are swapped, so the arc is treated as running from sa to ea
            // with increasing angle.
            double ea = getAngle(x2 - xcenter, y2 - ycenter);

            if (!sweep)
                Swap(ref sa, ref ea);

            // When that range wraps past 0 it is stored reversed with inv set, and the tests below
            // then check the complementary interval.
            bool inv = false;

            if (sa > ea)
            {
                Swap(ref sa, ref ea);
                inv = true;
            }

            // An extreme whose angle lies outside the arc's range isn't reached, so that side of
            // the box falls back to the smaller or larger end-point coordinate; in the example
            // above 3π/2 lies outside 0 to π, so ymin becomes 0.
            if (!inv && (sa > sx1 || ea < sx1) || (inv && !(sa > sx1) && !(ea < sx1)))
                xmin = (x1 < x2) ? x1 : x2;

            if (!inv && (sa > sx2 || ea < sx2) || (inv && !(sa > sx2) && !(ea < sx2)))
                xmax = (x1 > x2) ? x1 : x2;

            if (!inv && (sa > sy1 || ea < sy1) || (inv && !(sa > sy1) && !(ea < sy1)))
                ymin = (y1 < y2) ? y1 : y2;

            if (!inv && (sa > sy2 || ea < sy2) || (inv && !(sa > sy2) && !(ea < sy2)))
                ymax = (y1 > y2) ? y1 : y2;
        }
        /// <summary>
        /// Exchanges two values; used to keep bounds and their angles ordered together.
        /// </summary>
        void Swap<T>(ref T lhs, ref T rhs)
        {
            T tmp = lhs;
            lhs = rhs;
            rhs = tmp;
        }

        /// <summary>
        /// Removes the invalid characters for a MapServer layer name
        /// </summary>
        /// <param name="layerName"></param>
        /// <returns></returns>
        private string ReplaceInvalidLayerName(string layerName)
        {
            // Each listed character, space and colon included, becomes an underscore: Split cuts
            // at every occurrence and Join puts _ back, so Schema:Roads becomes Schema_Roads and a
            // & b becomes a___b.
            char[] charsToRemove = { '&', ' ', '#', '\\', '=', '/', '\'', ':' };
            return String.Join("_", layerName.Split(charsToRemove));
        }
        
    }
}
