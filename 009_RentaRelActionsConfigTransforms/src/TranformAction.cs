/*
 * Applies an XML document transform to a source XML file and writes the transformed document to a
 * destination file, as a custom action. Execute resolves the properties and takes the transform
 * text either inline or from a file. It then loads the source, runs the transformation with a
 * TransformLogger that forwards library messages to the action context, and saves the result.
 * Validate reports each missing setting separately.
 */
using System.IO;
using RentaRel.CustomActionApi;
using Microsoft.Web.XmlTransform;
using System.Xml;
using MessageType = RentaRel.CustomActionApi.MessageType;

namespace RentaRel.Actions.ConfigTransforms
{
    public class TranformAction : StandardAction
    {
        public override bool Execute()
        {
            var source = ExpandProperty("Source", true);
            var destination = ExpandProperty("Destination", true);
            var transformFile = ExpandProperty("TransformFile");
            string transform = ExpandProperty("Transform");

            if (!File.Exists(source))
            {
                SendMessage("Source file does not exist : " + source, MessageType.Error);
                return false;
            }

            // A non-empty TransformFile wins: its contents replace any inline Transform text read
            // above.
            if (!string.IsNullOrEmpty(transformFile))
            {
                if (!File.Exists(transformFile))
                {
                    SendMessage("Transform file does not exist : " + transformFile, MessageType.Error);
                    return false;
                }
                using (var reader = new StreamReader(transformFile))
                {
                    transform = reader.ReadToEnd();
                }
            }

            if (string.IsNullOrEmpty(transform))
            {
                SendMessage("Transform is empty", MessageType.Error);
                return false;
            }
            var doc = new XmlDocument();
            doc.Load(source);
            
            var xdtLogger = new TransformLogger((bool)GetProperty("Verbose"), Context);
            // False tells the library that transform holds the transform markup itself rather than
            // a path to a transform file.
            var xdt = new XmlTransformation(transform, false, xdtLogger);
            var result = xdt.Apply(doc);
            // The document is saved before the result is returned, so the destination is written
            // whether Apply reports true or false.
            doc.Save(destination);
            
            return result;
        }

        public override void Validate()
        {
            if(string.IsNullOrEmpty(GetString("Source")))
                SendValidationError("Source", "Source File must be specified");

            if (string.IsNullOrEmpty(GetString("Destination")))
                SendValidationError("Destination", "Destination File must be specified");

            if(string.IsNullOrEmpty(GetString("TransformFile")) && string.IsNullOrEmpty(GetString("Transform")))
                SendValidationError("Transform", "Either the TransformFile or the Transform text must be supplied");
        }
    }
}
