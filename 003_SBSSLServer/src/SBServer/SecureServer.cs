/*
 * A TLS server with no behaviour beyond the base: both constructors only forward to TElSSLServer.
 * The nested MetaClass keeps one shared class reference, built in its static constructor, whose
 * @new overloads create TElSecureServer instances. The class is hidden from the toolbox.
 */
using System;
using SBSSLServer;

namespace SBServer
{
	[System.ComponentModel.ToolboxItem(false)]
		public class TElSecureServer : TElSSLServer
	{
        public new class MetaClass : TElSSLServer.MetaClass
        {		 
		    internal static readonly TElSecureServer.MetaClass fInstance;

		    public MetaClass()
		    {}

            public static TElSecureServer.MetaClass Instance
		    {
			    get { return fInstance; }
		    }

           
            public override System.Type ActualType
		    {
			    get { return typeof(TElSecureServer); }
		    }

		    static MetaClass()
		    {
			     fInstance = new TElSecureServer.MetaClass();
		    }

            public override object @new()
            {
                return new TElSecureServer();
            }

		    public object  @new(System.ComponentModel.Component Owner)
		    {
			    return new TElSecureServer(Owner);
         	}

        }


        /// <summary>
        /// Returns the single shared MetaClass instance, whose ActualType is TElSecureServer.
        /// </summary>
        public override SBSSLCommon.TElSSLClass.MetaClass GetMetaClass()
        { 
             return MetaClass.fInstance;
        }

	    public TElSecureServer(System.ComponentModel.Component Owner) : base(Owner)
	    {

	    }

	    public TElSecureServer()
	    {
        }
    }
}
