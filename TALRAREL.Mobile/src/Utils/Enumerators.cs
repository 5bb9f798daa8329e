/*
 * Declares the option sets used across the mobile code as enums. Most take implicit values
 * counting up from zero, so the first member is what an unassigned field or default(T) holds, and
 * reordering members renumbers them. RentCaféUserTypes instead pins every value explicitly.
 * LayeredIcons attaches a one-character Text string to each member through a Description
 * attribute, grouped by icon name into fill, numbered and border layers. LayeredIconSet names one
 * member per group and is numbered independently of LayeredIcons.
 */
namespace TALRAREL.Mobile.Utils
{
    /// <summary>
    /// Default is member zero, so a label whose type is never set reads as Default.
    /// </summary>
    public enum LabelTypes
    {
        Default,
        Caption,
        PageTitle,
        PageSubTitle,
        SectionTitle,
        SectionSubTitle,
        ItemTitle,
        ItemSubTitle,
        Heading,
        SmallText,
        TinyText,
        LargeText,
        BoldText,
        SmallBoldLabel
    }

    public enum LineStyles
    {
        Solid,
        Dashed,
        Dotted
    }

    public enum LineType
    {
        Vertical,
        Horizontal
    }

    /// <summary>
    /// Not a flags enum: values run 0, 1, 2, so RememberPasswordAndAutoLogin is a value of its own
    /// rather than a bit combined with RememberPassword, and a &gt;= RememberPassword test matches
    /// both remembering options.
    /// </summary>
    public enum LoginOptions
    {
        None,
        RememberPassword,
        RememberPasswordAndAutoLogin
    }

    public enum LookupSortBy
    {
        Default,
        Header,
        Detail,
    }

    /// <summary>
    /// Denied is member zero, so an unset PermissionStatus reads as Denied rather than Unknown;
    /// code that wants Unknown as a starting value must assign it.
    /// </summary>
    public enum PermissionStatus
    {
        Denied,
        Disabled,
        Granted,
        Restricted,
        Unknown,
    }

    /// <summary>
    /// Unknown is member zero here, unlike in PermissionStatus, so an unset PermissionType reads as
    /// Unknown.
    /// </summary>
    public enum PermissionType
    {
        Unknown,
        Camera,
        Contacts,
        Location,
        Microphone,
        Phone,
        Photos,
        Sensors,
        Sms,
        Storage,
        Speech,
        LocationAlways,
        LocationWhenInUse,
        MediaLibrary,
    }

    public enum Shapes
    {
        Default = 0,
        Circle,
        Square,
    }

    public enum StackTypes
    {
        Default = 0,
        Cell,
    }

    /// <summary>
    /// Upper is zero, so an unset Thumb holds Upper.
    /// </summary>
    public enum Thumb
    {
        Upper,
        Lower,
    }

    /// <summary>
    /// ComparePartial is zero and so is the default value.
    /// </summary>
    public enum TranslationTypes
    {
        ComparePartial,
        CompareFull
    }

    /// <summary>
    /// Fingerprint is zero, so an unassigned UserSettingType reads as Fingerprint rather than as no
    /// setting.
    /// </summary>
    public enum UserSettingType
    {
        Fingerprint,
        PushNotification
    }

    /// <summary>
    /// None is zero, the value an unset field holds.
    /// </summary>
    public enum WebshareTypes
    {
        None,
        Voyager,
        VoyagerPlus,
        /// <summary>
        /// The identifier contains é, so ToString yields "RentCafé" and Enum.Parse needs the
        /// accented text; it is a different identifier from RentCaféUserTypes.RentCafe, which has
        /// no accent.
        /// </summary>
        RentCafé,
    }

    /// <summary>
    /// Every member has an explicit value, so reordering or inserting members leaves existing
    /// numbers unchanged. The values have gaps, so casting an arbitrary integer such as 102 gives a
    /// value that matches no member unless it is checked with Enum.IsDefined.
    /// </summary>
    public enum RentCaféUserTypes
    {
        All = 0,
        Tenant = 1,
        Company = 2,
        SiteManager = 101,
        Prospect = 103,
        CallCenter = 104,
        RentCafe = 105,
        Matrix = 106,
        SalesILSTeam = 107,
        Landlord = 110,
        Owner = 120,
        CallAutomationTechnician = 150,
        NonRegisteredTenant = 301,
        NonRegisteredProspect = 302,
        NonRegisteredContact = 303,
        ResidentContact = 304,
        RentCafeUser = 306,
        VoyagerProspect = 380,
        StudentGuarantor = 478,
        VoyagerContact = 479,
        NonRegisteredStudentGuarantor = 490,
        SeniorProspect = 596,
        SeniorContact = 597,
        CorporateClient = 650,
        NonRegisteredCorporateClient = 652,
        VoyagerPMUser = 999,
        NonRegisteredSeniorContact = 5971
    }

    /// <summary>
    /// Internal, unlike the other enums here, so it is reachable only inside this assembly. The
    /// underlying integer of each member comes from its declaration position and has no link to its
    /// Text string.
    /// </summary>
    internal enum LayeredIcons
    {
        /// <summary>
        /// Each member carries one single-character string in the attribute's Text property.
        /// Inserting a member shifts the integer of every later member but leaves their Text
        /// unchanged.
        /// </summary>
        [Description(Text = "\uE925")]
        FollowUp_1,
        [Description(Text = "\uE926")]
        FollowUp_2,

        [Description(Text = "\uE91E")]
        BullzEye_Fill,
        [Description(Text = "\uE91F")]
        BullzEye_1,
        [Description(Text = "\uE920")]
        BullzEye_2,
        [Description(Text = "\uE921")]
        BullzEye_Border,

        [Description(Text = "\uE91A")]
        Appointment_Fill,
        [Description(Text = "\uE91B")]
        Appointment_1,
        [Description(Text = "\uE91C")]
        Appointment_2,

        [Description(Text = "\uE916")]
        Email_Fill,
        [Description(Text = "\uE917")]
        Email_1,

        [Description(Text = "\uE914")]
        API_Fill,
        [Description(Text = "\uE915")]
        API_1,

        [Description(Text = "\uE913")]
        SMS_Fill,
        [Description(Text = "\uE911")]
        SMS_1,
        [Description(Text = "\uE912")]
        SMS_2,

        [Description(Text = "\uE90B")]
        RENTCafeLogo_1,
        [Description(Text = "\uE90C")]
        RENTCafeLogo_2,
        [Description(Text = "\uE90D")]
        RENTCafeLogo_3,
        [Description(Text = "\uE90E")]
        RENTCafeLogo_4,
        [Description(Text = "\uE918")]
        RENTCafeLogo_5,
        [Description(Text = "\uE919")]
        RENTCafeLogo_6,
        [Description(Text = "\uE910")]
        RENTCafeLogo_Shadow,

        [Description(Text = "\uE906")]
        Portal_Fill,
        [Description(Text = "\uE907")]
        Portal_1,
        [Description(Text = "\uE908")]
        Portal_2,

        [Description(Text = "\uE905")]
        Mic_Fill,
        [Description(Text = "\uE903")]
        Mic_1,
        [Description(Text = "\uE904")]
        Mic_2,

        [Description(Text = "\uE900")]
        MeterReader_1,
        [Description(Text = "\uE901")]
        MeterReader_2,
        [Description(Text = "\uE902")]
        MeterReader_Border,

        [Description(Text = "\uE929")]
        HeadPhone_1,
        [Description(Text = "\uE92A")]
        HeadPhone_2,
        [Description(Text = "\uE92B")]
        HeadPhone_3,

        [Description(Text = "\uE923")]
        SisterCommunityLeads_1,
        [Description(Text = "\uE924")]
        SisterCommunityLeads_2,
        [Description(Text = "\uE927")]
        SisterCommunityLeads_3,
        [Description(Text = "\uE928")]
        SisterCommunityLeads_Border,

        [Description(Text = "\uE92C")]
        Chat_Fill,
        [Description(Text = "\uE92D")]
        Chat_1,
        [Description(Text = "\uE92E")]
        Chat_2,

        [Description(Text = "\uE91D")]
        VoiceMail_Fill,
        [Description(Text = "\uE922")]
        VoiceMail_1,

        [Description(Text = "\uE92F")]
        ShowUnit_Fill,
        [Description(Text = "\uE930")]
        ShowUnit_1,
        [Description(Text = "\uE934")]
        ShowUnit_2,
        [Description(Text = "\uE933")]
        ShowUnit_Border,

        [Description(Text = "\uE931")]
        Camera_Fill,
        [Description(Text = "\uE932")]
        Camera_1,

        [Description(Text = "\uE935")]
        Play_Fill,
        [Description(Text = "\uE936")]
        Play_1,
        [Description(Text = "\uE937")]
        Play_2,

        [Description(Text = "\uE949")]
        CRMQueue_1,
        [Description(Text = "\uE94A")]
        CRMQueue_2,
        [Description(Text = "\uE94C")]
        CRMQueue_3,
        [Description(Text = "\uE94B")]
        CRMQueue_4,

        [Description(Text = "\uE909")]
        CallAutomation_Fill,
        [Description(Text = "\uE90A")]
        CallAutomation_1,
        [Description(Text = "\uE94D")]
        CallAutomation_2,
        [Description(Text = "\uE94E")]
        CallAutomation_3,

        [Description(Text = "\uE94F")]
        SearchUser_1,
        [Description(Text = "\uE950")]
        SearchUser_2,

        [Description(Text = "\uE952")]
        Copy_Fill,
        [Description(Text = "\uE953")]
        Copy_1,

        [Description(Text = "\uE93E")]
        Offline_Fill,
        [Description(Text = "\uE93F")]
        Offline_1,
        [Description(Text = "\uE940")]
        Offline_2,

        [Description(Text = "\uE941")]
        Dot_1,

        [Description(Text = "\uE942")]
        Queue_Fill,
        [Description(Text = "\uE945")]
        Queue_1,
        [Description(Text = "\uE943")]
        Queue_2,
        [Description(Text = "\uE944")]
        Queue_3,

        [Description(Text = "\uE93B")]
        AddGuest_Fill,
        [Description(Text = "\uE93C")]
        AddGuest_1,
        [Description(Text = "\uE93D")]
        AddGuest_2,

        [Description(Text = "\uE938")]
        AddActivity_Fill,
        [Description(Text = "\uE939")]
        AddActivity_1,
        [Description(Text = "\uE93A")]
        AddActivity_2,

        [Description(Text = "\uE948")]
        EmailReceived_Fill,
        [Description(Text = "\uE951")]
        EmailReceived_1,
        [Description(Text = "\uE954")]
        EmailReceived_2,

        [Description(Text = "\uE955")]
        EmailSent_Fill,
        [Description(Text = "\uE956")]
        EmailSent_1,
        [Description(Text = "\uE957")]
        EmailSent_2,

        [Description(Text = "\uE946")]
        EmailDraft_Fill,
        [Description(Text = "\uE947")]
        EmailDraft_1,
    }

    /// <summary>
    /// Holds one member per LayeredIcons group: 29 members for the 29 groups, in the same group
    /// order. Each is named after that group's highest-numbered layer, leaving out Fill, Border and
    /// Shadow. The numbers differ from LayeredIcons: BullzEye_2 is 1 here but 4 there, because
    /// LayeredIcons counts FollowUp_1, FollowUp_2, BullzEye_Fill and BullzEye_1 first. An integer
    /// cast between the two enums therefore lands on a different name, and only matching by name
    /// lines them up.
    /// </summary>
    public enum LayeredIconSet
    {
        FollowUp_2,
        BullzEye_2,
        Appointment_2,
        Email_1,
        API_1,
        SMS_2,
        RENTCafeLogo_6,
        Portal_2,
        Mic_2,
        MeterReader_2,
        HeadPhone_3,
        SisterCommunityLeads_3,
        Chat_2,
        VoiceMail_1,
        ShowUnit_2,
        Camera_1,
        Play_2,
        CRMQueue_4,
        CallAutomation_3,
        SearchUser_2,
        Copy_1,
        Offline_2,
        Dot_1,
        Queue_3,
        AddGuest_2,
        AddActivity_2,
        EmailReceived_2,
        EmailSent_2,
        EmailDraft_1,
    }
}
