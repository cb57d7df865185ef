/*
 * Applies an XML document transform to a source XML file and writes the result to a destination
 * path. Execute reads the action's properties, takes the transform markup from a file or from
 * inline text, loads the source, applies the transform with a logger tied to the action context,
 * then saves. Validate reports missing settings by property name.
 */
using Microsoft.Web.Publishing.Tasks;
using System.IO;
using System.Xml;
using RentaRel.CustomActionApi;

namespace RentaRel.Actions.ConfigTransforms
{
    public class TranformAction : StandardAction
    {
        public override bool Execute()
        {
            var source = ExpandProperty("Source", true);
            var destination = ExpandProperty("Destination", true);
            var transformFile = ExpandProperty("TransformFile");
            var transformXML = ExpandProperty("Transform");

            if (!File.Exists(source))
            {
                SendMessage("Source file does not exist : " + source);
                return false;
            }

            // A non-empty TransformFile wins: its contents overwrite any inline Transform text.
            if (!string.IsNullOrEmpty(transformFile))
            {
                //load from file
                if (!File.Exists(transformFile))
                {
                    SendMessage("Transform file does not exist : " + transformFile);
                    return false;
                }
                using (var reader = new StreamReader(transformFile))
                {
                    transformXML = reader.ReadToEnd();
                }
            }

            if (string.IsNullOrEmpty(transformXML))
            {
                SendMessage("Transform is empty");
                return false;
            }

            var sourceDoc = new XmlDocument();
            // With no resolver, external DTDs or entities referenced by the source are not fetched
            // during Load.
            sourceDoc.XmlResolver = null;
            sourceDoc.Load(source);

            var verbose = (bool) GetProperty("Verbose");
            var logger = new TransformLogger(verbose, Context);


            // The false argument means transformXML is the transform markup itself, not a file
            // path.
            var transformation = new XmlTransformation(transformXML, false, logger);

            var result = transformation.Apply(sourceDoc);

            // Saving happens even when Apply reports failure; the returned flag carries that
            // outcome.
            sourceDoc.Save(destination);

            return result;
        }

        public override void Validate()
        {
            if (string.IsNullOrEmpty(GetString("Source")))
            {
                SendValidationError("Source", "Source File must be specified");
            }

            if (string.IsNullOrEmpty(GetString("Destination")))
            {
                SendValidationError("Destination", "Destination File must be specified");
            }

            // Only one of the two must be set; Execute prefers the file when both are.
            if (string.IsNullOrEmpty(GetString("TransformFile")) && string.IsNullOrEmpty(GetString("Transform")))
            {
                SendValidationError("Transform", "Either the TransformFile or the Transform text must be supplied");
            }
        }
    }
}
