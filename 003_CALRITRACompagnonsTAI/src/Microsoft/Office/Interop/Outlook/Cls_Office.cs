using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Microsoft.Office.Interop.Outlook
{
	// Types exposed by assembly 'Outlook'.

	/// <summary>
	///      Specifies the format of the body of an item.
	/// </summary>
	[TypeIdentifier("00062fff-0000-0000-c000-000000000046", "Microsoft.Office.Interop.Outlook.OlBodyFormat")]
	public enum OlBodyFormat
	{
		/// <summary>
		///      Unspecified format.
		///      Initial value.
		/// </summary>
		olFormatUnspecified = 0,

		/// <summary>
		///      Plain text.
		///      Representing the body property.
		/// </summary>
		olFormatPlain = 1,

		/// <summary>
		///      HTML format.
		///      Representing the HTMLBody property.
		/// </summary>
		olFormatHTML = 2,

		/// <summary>
		///      Rich Text Format.
		///      Representing the RTFBody property.
		/// </summary>
		olFormatRichText = 3,
	}

	/// <summary>
	///      Represents a recipient of an Outlook item.
	/// </summary>
	[Guid("00063045-0000-0000-C000-000000000046")]
	[TypeIdentifier()]
	[ComImport()]
	public interface Recipient
	{
		/// <summary>
		///      Returns or sets a Long value indicating the recipient type.
		///      For more information, see OlMeetingRecipientType
		/// </summary>
		[DispId(3093)]
		int Type
		{
			// InternalCall means there is no managed body; the runtime routes the call to the COM
			// object behind the interface.
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(3093)]
			get;

			// The recipient type is a plain int here and is not tied to any enum declared in this
			// code.
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(3093)]
			[param: In]
			set;
		}
	}

	/// <summary>
	///      Collection of the recipients of an Outlook item.
	/// </summary>
	[TypeIdentifier()]
	[DefaultMember("Item")]
	[ComImport()]
	[Guid("0006303B-0000-0000-C000-000000000046")]
	public interface Recipients : IEnumerable
	{

        /// <summary>
        /// Creates a Recipient object /
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
	    [DispId(111)]
	    [return: MarshalAs(UnmanagedType.Interface)]
	    Recipient Add([MarshalAs(UnmanagedType.BStr)] [In] string Name);
    }

    /// <summary>
    /// Specifies the display importance or sensitivity of an Outlook item.
    /// Used with the Importance property item.
    /// </summary>
    [TypeIdentifier("00062fff-0000-0000-c000-000000000046", "Microsoft.Office.Interop.Outlook.OlImportance")]
    public enum OlImportance
    {
        olImportanceLow = 0,

        olImportanceNormal = 1,

        olImportanceHigh = 2,
    }

    /// <summary>
    /// Represents a mail message in an Outlook folder.
    /// </summary>
    [Guid("00063034-0000-0000-C000-000000000046")]
	[TypeIdentifier()]
	[ComImport()]
	public interface _MailItem
	{
		/// <summary>
		/// Returns an Application object that represents the parent Microsoft Outlook application for the specified object.
		/// For more information, see Application Class.
		/// </summary>
		[DispId(61440)]
		Application Application
		{
			// The DispId must equal the dispatch identifier Outlook assigns to this member, or
			// late-bound calls reach a different member or fail.
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(61440)]
			[return: MarshalAs(UnmanagedType.Interface)]
			get;
		}

		/// <summary>
		/// Represents the Attachments in an item.
		/// For more information, see Attachments Class.
		/// </summary>
		[DispId(63509)]
		Attachments Attachments
		{
			// This returns the live COM collection of the item; attachments are added through it,
			// not set as a property.
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(63509)]
			[return: MarshalAs(UnmanagedType.Interface)]
			get;
		}
		/// <summary>
		/// Returns or sets the text in the message body.
		/// </summary>
		[DispId(37120)]
		string Body
		{
			// This is the plain-text body. HTMLBody holds the HTML body, and which one applies
			// follows BodyFormat.
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(37120)]
			[return: MarshalAs(UnmanagedType.BStr)]
			get;

			// The string is marshalled as a BSTR on its way to Outlook.
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(37120)]
			[param: In]
			[param: MarshalAs(UnmanagedType.BStr)]
			set;
		}

		/// <summary>
		/// Returns or sets the Microsoft Outlook importance level for the item. For more information, see OlImportance.
		/// </summary>
		[DispId(23)]
		OlImportance Importance
		{
			// The value is marshalled as the integer of OlImportance: 0 is low, 1 is normal and 2
			// is high.
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(23)]
			get;

			// Values outside 0 to 2 have no member in OlImportance.
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(23)]
			[param: In]
			set;
		}

		/// <summary>
		/// Returns or sets a String representing the subject of the Microsoft Outlook item.
		/// </summary>
		[DispId(55)]
		string Subject
		{
			// The string is marshalled as a BSTR in both directions.
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(55)]
			[return: MarshalAs(UnmanagedType.BStr)]
			get;

			// The setter takes the same BSTR marshalling as the getter.
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(55)]
			[param: In]
			[param: MarshalAs(UnmanagedType.BStr)]
			set;
		}
		/// <summary>
		/// Displays an inspector window for the specified Outlook item. For more information, see Display Method.
		/// </summary>
		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(61606)]
		void Display([In] [Optional] [MarshalAs(UnmanagedType.Struct)] object Modal);

		/// <summary>
		/// Saves the Outlook item.
		/// </summary>
		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(61512)]
		void Save();

		/// <summary>
		/// Returns the item's body in HTML format. Read/write.
		/// For more information, see HTMLBody Property.
		/// </summary>
		[DispId(62468)]
		string HTMLBody
		{
			// This is the HTML form of the body, used when BodyFormat is olFormatHTML (2).
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(62468)]
			[return: MarshalAs(UnmanagedType.BStr)]
			get;

			// The HTML is passed to Outlook as a BSTR.
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(62468)]
			[param: In]
			[param: MarshalAs(UnmanagedType.BStr)]
			set;
		}

		/// <summary>
		/// Returns or sets a Boolean value indicating whether a delivery report is requested by the originator for the Microsoft Outlook item.
		/// </summary>
		[DispId(35)]
		bool OriginatorDeliveryReportRequested
		{
			// Setting this only requests a delivery report for the item.
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(35)]
			get;

			// The bool is passed to Outlook through COM.
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(35)]
			[param: In]
			set;
		}

		/// <summary>
		/// Returns or sets a Boolean value indicating whether the sender of this message requests a read receipt.
		/// </summary>
		[DispId(41)]
		bool ReadReceiptRequested
		{
			// Setting this only asks that the recipient send a read receipt.
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(41)]
			get;

			// The bool is passed to Outlook through COM.
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(41)]
			[param: In]
			set;
		}

		/// <summary>
		/// Represents the Recipients collection for the message. For more information, see Recipients Class.
		/// </summary>
		[DispId(63508)]
		Recipients Recipients
		{
			// New recipients are added through this collection, whose Add takes the recipient name
			// as a BSTR.
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(63508)]
			[return: MarshalAs(UnmanagedType.Interface)]
			get;
		}

		/// <summary>
		/// Sends the MailItem. For more information, see Send Method.
		/// </summary>
		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(61557)]
		void Send();

	
		/// <summary>
		/// Returns or sets a OlBodyFormat that specifies the format of the body of an item.
		/// For more information, see OlBodyFormat.
		/// </summary>
		[DispId(64073)]
		OlBodyFormat BodyFormat
		{
			// The value is marshalled as the integer of OlBodyFormat, from 0 (unspecified) to 3
			// (rich text).
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(64073)]
			get;

			// Setting the format decides which body property, Body or HTMLBody, Outlook renders.
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(64073)]
			[param: In]
			set;
		}


        /// <summary>
        /// Code page used for the plain text in the body
        /// For more information, see InternetCodepage Property
        /// </summary>
        [DispId(16350)]
        int InternetCodepage
        {
            // This is the code page number used for the plain text of the body.
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(16350)]
            get;

            // The value is a Windows code page number passed as an int.
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(16350)]
            [param: In]
            set;
        }
        /// <summary>
        /// Returns or sets the Account that will be used to send the item.
        /// For more information, see Account Class.
        /// </summary>
        [DispId(64209)]
        Account SendUsingAccount
        {
            // This returns the account the item will be sent with, as an Account interface.
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(64209)]
            [return: MarshalAs(UnmanagedType.Interface)]
            get;

            // The account is passed to Outlook as a COM interface pointer.
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(64209)]
            [param: In]
            [param: MarshalAs(UnmanagedType.Interface)]
            set;
        }
    }

    /// <summary>
    /// The GUID must equal the interface identifier that Outlook exposes; TypeIdentifier lets the
    /// runtime treat this type as equivalent to another declaration with the same identity.
    /// </summary>
    [Guid("00063002-0000-0000-C000-000000000046")]
    [TypeIdentifier()]
    [ComImport()]
    public interface _NameSpace
    {
        /// <summary>
        /// Every argument is optional and passed as a VARIANT, so callers may omit any of them.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(8453)]
        void Logon(
            [In, Optional, MarshalAs(UnmanagedType.Struct)] 
            object Profile,
            [In, Optional, MarshalAs(UnmanagedType.Struct)] 
            object Password, 
            [In, Optional, MarshalAs(UnmanagedType.Struct)] 
            object ShowDialog,
            [In, Optional, MarshalAs(UnmanagedType.Struct)] 
            object NewSession);

        /// <summary>
        /// Returns an Accounts object that represents the Microsoft Outlook e-mail accounts that have been set up in this profile.
        /// For more information, see Accounts Class.
        /// </summary>
        [DispId(64208)]
        Accounts Accounts
        {
            // This lists the e-mail accounts set up in the current profile.
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(64208)]
            [return: MarshalAs(UnmanagedType.Interface)]
            get;
        }
    }

    /// <summary>
    /// Specifies the type of MAPI item.
    /// </summary>
    [TypeIdentifier("00062fff-0000-0000-c000-000000000046", "Microsoft.Office.Interop.Outlook.OlItemType")]
    public enum OlItemType
    {

        /// <summary>
        /// olMailItem is 0 and the following members count up to olDistributionListItem = 7.
        /// </summary>
        olMailItem,

        olAppointmentItem,

        olContactItem,

        olTaskItem,

        olJournalItem,

        olNoteItem,

        olPostItem,

        olDistributionListItem,

        /// <summary>
        /// 8 to 10 are skipped, so the two mobile types are pinned explicitly at 11 and 12.
        /// </summary>
        olMobileItemSMS = 11,

        olMobileItemMMS = 12
    }

    /// <summary>
    /// Collection of the attachments of an Outlook item.
    /// </summary>
    [DefaultMember("Item")]
    [TypeIdentifier()]
    [Guid("0006303C-0000-0000-C000-000000000046")]
    [ComImport()]
    public interface Attachments : IEnumerable
    {
        /// <summary>
        /// Creates a new Attachment object.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(101)]
        [return: MarshalAs(UnmanagedType.Interface)]
        Attachment Add(
            [In, MarshalAs(UnmanagedType.Struct)] 
            object Source, 
            [In, Optional, MarshalAs(UnmanagedType.Struct)] 
            object Type,
            [In, Optional, MarshalAs(UnmanagedType.Struct)] 
            object Position, 
            [In, Optional, MarshalAs(UnmanagedType.Struct)] 
            object DisplayName);    
    }

    /// <summary>
    /// Specifies the type of a recipient of a mail item.
    /// </summary>
    [TypeIdentifier("00062fff-0000-0000-c000-000000000046", "Microsoft.Office.Interop.Outlook.OlMailRecipientType")]
    public enum OlMailRecipientType
    {
        olOriginator = 0,

        olTo = 1,

        olCC = 2,

        olBCC = 3
    }

    /// <summary>
    /// Represents the entire Microsoft Outlook application.
    /// </summary>
    [Guid("00063001-0000-0000-C000-000000000046")]
    [TypeIdentifier()]
    [ComImport()]
    public interface _Application
    {
        /// <summary>
        /// Creates and returns a new Microsoft Outlook item.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(266)]
        [return: MarshalAs(UnmanagedType.IDispatch)]
        object CreateItem([In] OlItemType ItemType);

        /// <summary>
        /// Returns a NameSpace object of the specified type ("MAPI").
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(272)]
        [return: MarshalAs(UnmanagedType.Interface)]
        NameSpace GetNamespace([In, MarshalAs(UnmanagedType.BStr)] string Type);

        /// <summary>
        /// Returns the NameSpace object for the current session.
        /// </summary>
        [DispId(61451)]
        NameSpace Session
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(61451)]
            [return: MarshalAs(UnmanagedType.Interface)]
            get;
        }
    }

    /// <summary>
    /// The Outlook application, created from its class identifier.
    /// </summary>
    [Guid("00063001-0000-0000-C000-000000000046")]
    [TypeIdentifier()]
    [ComImport()]
    [CoClass(typeof(object))]
    public interface Application : _Application
    {
    }

    /// <summary>
    /// Represents an abstract root object for the MAPI data source.
    /// </summary>
    [Guid("00063002-0000-0000-C000-000000000046")]
    [TypeIdentifier()]
    [ComImport()]
    public interface NameSpace : _NameSpace
    {
    }

    /// <summary>
    /// Represents a mail message in an Outlook folder.
    /// </summary>
    [Guid("00063034-0000-0000-C000-000000000046")]
    [TypeIdentifier()]
    [ComImport()]
    public interface MailItem : _MailItem
    {
    }

    /// <summary>
    /// Represents an e-mail account of the current profile.
    /// </summary>
    [Guid("00063507-0000-0000-C000-000000000046")]
    [TypeIdentifier()]
    [ComImport()]
    public interface Account
    {
        /// <summary>
        /// Returns the Simple Mail Transfer Protocol address of the account.
        /// </summary>
        [DispId(64225)]
        string SmtpAddress
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(64225)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
        }
    }

    /// <summary>
    /// Collection of the accounts of the current profile.
    /// </summary>
    [DefaultMember("Item")]
    [TypeIdentifier()]
    [Guid("000630C4-0000-0000-C000-000000000046")]
    [ComImport()]
    public interface Accounts : IEnumerable
    {
    }

    /// <summary>
    /// Represents a document or link to a document contained in an Outlook item.
    /// </summary>
    [Guid("00063007-0000-0000-C000-000000000046")]
    [TypeIdentifier()]
    [ComImport()]
    public interface Attachment
    {
    }
}
