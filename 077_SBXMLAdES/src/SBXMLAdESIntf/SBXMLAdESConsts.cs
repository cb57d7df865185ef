/*
 * Declares the integer flags and codes that the XAdES code tests, together with its internal error
 * messages. The xip, xo and xvr constants are single-bit values, so several can be combined in one
 * Int32 with bitwise OR and tested with AND. The TSP constants are timestamp kind codes, and some
 * of them are sums of others. Unit inherits from __Global so that every constant can also be
 * reached through an instance of Unit.
 */
using System;
using SBXMLAdESIntf;

namespace SBXMLAdESIntf
{
	public partial class __Global
	{
	    /// <summary>
	    /// The xip values 1, 2, 4 and 8 each use their own bit, so any mix of the four can be
	    /// stored in one mask.
	    /// </summary>
	    public const Int32 xipSignerRole = 1;
        public const Int32 xipProductionPlace = 2;
	    public const Int32 xipSignerRoleV2 = 4;
        public const Int32 xipProductionPlaceV2 = 8;
		
	    public const Int32 xoUseHexSerialNumber = 1;
		
	    /// <summary>
	    /// Each xvr value is a distinct power of two, so one validation result can carry several of
	    /// these flags at once. The values go straight from 64 to 65536, which leaves bits 7 to 15
	    /// unused.
	    /// </summary>
	    public const Int32 xvrInternalError = 1;
        public const Int32 xvrNotSigned = 2;
        public const Int32 xvrNoSigningCertificate = 4;
        public const Int32 xvrSigningCertificateNotSigned = 8;
        public const Int32 xvrSigningCertificateIncomplete = 16;
        public const Int32 xvrSigningCertificateInvalid = 32;
        public const Int32 xvrInconsistentSigningCertificate = 64;
        /// <summary>
        /// From here on the flags come in pairs for each timestamp kind: an Invalid bit followed by
        /// an Incomplete bit at twice its value.
        /// </summary>
        public const Int32 xvrIndividualDataObjectsTimestampInvalid = 65536;
        public const Int32 xvrIndividualDataObjectsTimestampIncomplete = 131072;
        public const Int32 xvrAllDataObjectsTimestampInvalid = 262144;
        public const Int32 xvrAllDataObjectsTimestampIncomplete = 524288;
        public const Int32 xvrSignatureTimestampInvalid = 1048576;
        public const Int32 xvrSignatureTimestampIncomplete = 2097152;
        public const Int32 xvrRefsOnlyTimestampInvalid = 4194304;
        public const Int32 xvrRefsOnlyTimestampIncomplete = 8388608;
        public const Int32 xvrSigAndRefsTimestampInvalid = 16777216;
        public const Int32 xvrSigAndRefsTimestampIncomplete = 33554432;
        public const Int32 xvrArchiveTimestampInvalid = 67108864;
        public const Int32 xvrArchiveTimestampIncomplete = 134217728;
		
		/// <summary>
		/// These messages are internal and can only be used inside this assembly.
		/// </summary>
		internal const string SXMLQualifyingPropertiesNotFound = "QualifyingProperties object not found (or signature is not calculated).";
		internal const string SXMLSigningCertNotFound = "Signing certificate not found";
		internal const string SXMLUnsignedSignaturePropertyAlreadyExists = "Unsigned signature property already exists.";
		internal const string SXMLFailedToAddUnsignedSignaturePropertyToHigherForm = "Failed to add unsigned signature property from a lower XAdES form to existent signature with a higher XAdES form.";
		internal const string SXMLRetrievedCertificateBadMatch = "Retrieved certificate does not match specified CertID.";
		internal const string SXMLRetrievedCRLBadMatch = "Retrieved CRL does not match specified CRLRef.";
		internal const string SXMLRetrievedOCSPResponseBadMatch = "Retrieved OCSP response does not match specified OCSPRef.";
		internal const string SXMLInvalidXAdESVersion = "Invalid XAdES version";
		internal const string SXMLValidationInformationIncomplete = "Collected validation information is not complete";
		internal const string SXMLSignerProcessorExpected = "Signer processor expected";
		internal const string SXMLVerifierProcessorExpected = "Verifier processor expected";
		internal const string SXMLInvalidSignerProcessorArgument = "Invalid signer processor argument";
		internal const string SXMLCannotAddAllDataObjectsTimeStampToSignedDocument = "Cannot add AllDataObjectsTimeStamp to the signed xml document";
		internal const string SXMLAddArchiveTimestampNotSupportedAfterSigningEnd  = "Add ArchiveTimestamp not supported after signing completion. Use TElXAdESVerifier.AddArchiveTimestamp() method.";

        internal const Int32 TSP_SIGNATURE = 1;
        internal const Int32 TSP_REFS_ONLY = 2;
        internal const Int32 TSP_SIG_AND_REFS = 3;
        internal const Int32 TSP_ARCHIVE_BASE = 4;
        /// <summary>
        /// TSP_ARCHIVE is 7, which is TSP_ARCHIVE_BASE (4) plus TSP_SIG_AND_REFS (3).
        /// </summary>
        internal const Int32 TSP_ARCHIVE = 7;
        internal const Int32 TSP_ALL_DATA_OBJ = 8;
        internal const Int32 TSP_I_DATA_OBJ = 16;
        internal const Int32 TSP_ARCHIVE_1_4_1_BASE = 32;
        /// <summary>
        /// 39 is TSP_ARCHIVE_1_4_1_BASE (32) plus 7, the same offset that TSP_ARCHIVE adds to its
        /// base.
        /// </summary>
        internal const Int32 TSP_ARCHIVE_1_4_1 = 39;
        internal const Int32 TSP_REFS_ONLY_V2 = 64;
        /// <summary>
        /// 65 is TSP_REFS_ONLY_V2 (64) plus 1.
        /// </summary>
        internal const Int32 TSP_SIG_AND_REFS_V2 = 65;
	}

	/// <summary>
	/// Adds no members of its own.
	/// </summary>
	public class Unit : __Global
	{
		public Unit()
		{
		}
	}
}
