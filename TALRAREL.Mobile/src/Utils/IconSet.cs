/*
 * Gives each icon name one character, held as the Text value of a Description attribute on an
 * IconSet member, so code can go from a member to the char that stands for it. The members fall
 * into four runs told apart only by the prefixes fa_, md_, talrarel_ and layered_. Each member of
 * the first three runs carries exactly one attribute, while the 29 layered_ members carry none. No
 * member has an explicit value, so the compiler numbers all 1847 members 0 through 1846 in
 * declaration order, unrelated to their characters. Several names share a character, inside fa_
 * and between md_ and talrarel_, so the mapping only runs from member to character.
 */
namespace TALRAREL.Mobile.Utils
{
    /// <summary>
    /// The enum gives no underlying type and no explicit values, so it is backed by int and each
    /// member's value is its position in the list: fa_fa500Px is 0, the next member is 1, and so
    /// on. Inserting, removing or reordering any member shifts the value of every member after it.
    /// Any integer stored or compared outside the enum would then name a different icon.
    /// default(IconSet), and any IconSet field that was never assigned, equals fa_fa500Px. There is
    /// no separate empty or none value.
    /// </summary>
    public enum IconSet
    {
        /// <summary>
        /// Every character in the fa_ run lies between F000 and F2B4, inside the Unicode Private
        /// Use Area (E000 to F8FF), where code points have no standard meaning and show a glyph
        /// only if the drawing font defines one. No fa_ value falls in the E000 to EB4C span used
        /// by the md_ and talrarel_ runs, so fa_ characters can repeat only among fa_ members. Text
        /// is given a char literal, so it cannot be a string member, because C# has no implicit
        /// char to string conversion.
        /// </summary>
        [Description(Text = '\uF26E')]
        fa_fa500Px,
        /// <summary>
        /// The same word can sit under two prefixes with different characters. fa_Adjust is F042
        /// while md_Adjust is E39E, so changing only the prefix of a name in calling code changes
        /// the character, and that character then belongs to the other set's font.
        /// </summary>
        [Description(Text = '\uF042')]
        fa_Adjust,
        [Description(Text = '\uF170')]
        fa_Adn,
        [Description(Text = '\uF037')]
        fa_AlignCenter,
        [Description(Text = '\uF039')]
        fa_AlignJustify,
        [Description(Text = '\uF036')]
        fa_AlignLeft,
        [Description(Text = '\uF038')]
        fa_AlignRight,
        [Description(Text = '\uF270')]
        fa_Amazon,
        [Description(Text = '\uF0F9')]
        fa_Ambulance,
        /// <summary>
        /// F2A3 is also the character of fa_AslInterpreting further down. The two members have
        /// values 9 and 40 but yield the same char, so a lookup that starts from the character
        /// cannot tell which of the two names was meant.
        /// </summary>
        [Description(Text = '\uF2A3')]
        fa_AmericanSignLanguageInterpreting,
        [Description(Text = '\uF13D')]
        fa_Anchor,
        [Description(Text = '\uF17B')]
        fa_Android,
        [Description(Text = '\uF209')]
        fa_Angellist,
        /// <summary>
        /// The angle members are declared in name order, not code-point order. This member is F103,
        /// while the next three are F100, F101 and F102. The single-angle members that follow go
        /// F107, F104, F105, F106. Inside the fa_ run, declaration order does not track character
        /// order.
        /// </summary>
        [Description(Text = '\uF103')]
        fa_AngleDoubleDown,
        [Description(Text = '\uF100')]
        fa_AngleDoubleLeft,
        [Description(Text = '\uF101')]
        fa_AngleDoubleRight,
        [Description(Text = '\uF102')]
        fa_AngleDoubleUp,
        [Description(Text = '\uF107')]
        fa_AngleDown,
        [Description(Text = '\uF104')]
        fa_AngleLeft,
        [Description(Text = '\uF105')]
        fa_AngleRight,
        [Description(Text = '\uF106')]
        fa_AngleUp,
        [Description(Text = '\uF179')]
        fa_Apple,
        [Description(Text = '\uF187')]
        fa_Archive,
        [Description(Text = '\uF1FE')]
        fa_AreaChart,
        /// <summary>
        /// Filled and outlined arrow circles sit together by name but far apart by code point.
        /// ArrowCircleDown is F0AB but ArrowCircleODown is F01A, and the outlined left and right
        /// members jump to F190 and F18E, in the opposite order to their names.
        /// </summary>
        [Description(Text = '\uF0AB')]
        fa_ArrowCircleDown,
        [Description(Text = '\uF0A8')]
        fa_ArrowCircleLeft,
        [Description(Text = '\uF01A')]
        fa_ArrowCircleODown,
        [Description(Text = '\uF190')]
        fa_ArrowCircleOLeft,
        [Description(Text = '\uF18E')]
        fa_ArrowCircleORight,
        [Description(Text = '\uF01B')]
        fa_ArrowCircleOUp,
        [Description(Text = '\uF0A9')]
        fa_ArrowCircleRight,
        [Description(Text = '\uF0AA')]
        fa_ArrowCircleUp,
        [Description(Text = '\uF063')]
        fa_ArrowDown,
        [Description(Text = '\uF060')]
        fa_ArrowLeft,
        [Description(Text = '\uF061')]
        fa_ArrowRight,
        [Description(Text = '\uF062')]
        fa_ArrowUp,
        [Description(Text = '\uF047')]
        fa_Arrows,
        [Description(Text = '\uF0B2')]
        fa_ArrowsAlt,
        [Description(Text = '\uF07E')]
        fa_ArrowsH,
        [Description(Text = '\uF07D')]
        fa_ArrowsV,
        /// <summary>
        /// Shares F2A3 with fa_AmericanSignLanguageInterpreting. Several fa_ characters hold three
        /// or more names and many more hold two, so any lookup keyed on the character cannot keep
        /// every member name that maps to it.
        /// </summary>
        [Description(Text = '\uF2A3')]
        fa_AslInterpreting,
        [Description(Text = '\uF2A2')]
        fa_AssistiveListeningSystems,
        [Description(Text = '\uF069')]
        fa_Asterisk,
        [Description(Text = '\uF1FA')]
        fa_At,
        [Description(Text = '\uF29E')]
        fa_AudioDescription,
        /// <summary>
        /// fa_Automobile and fa_Car are both F1B9. Each such pair gives two distinct enum values
        /// for one character, so comparing members for equality is not the same as comparing their
        /// characters.
        /// </summary>
        [Description(Text = '\uF1B9')]
        fa_Automobile,
        [Description(Text = '\uF04A')]
        fa_Backward,
        [Description(Text = '\uF24E')]
        fa_BalanceScale,
        [Description(Text = '\uF05E')]
        fa_Ban,
        /// <summary>
        /// F19C is used three times in the fa_ run, by fa_Bank, fa_Institution and fa_University,
        /// at values 49, 363 and 673. All three read back the same char even though their integers
        /// are far apart.
        /// </summary>
        [Description(Text = '\uF19C')]
        fa_Bank,
        /// <summary>
        /// fa_BarChart and the next member, fa_BarChartO, both map to F080, so here the O suffix
        /// does not give a different character.
        /// </summary>
        [Description(Text = '\uF080')]
        fa_BarChart,
        [Description(Text = '\uF080')]
        fa_BarChartO,
        [Description(Text = '\uF02A')]
        fa_Barcode,
        /// <summary>
        /// F0C9 is shared by fa_Bars, fa_Navicon and fa_Reorder. md_Reorder is a separate
        /// character, E8FE, so the same word under the md_ prefix does not land on this one.
        /// </summary>
        [Description(Text = '\uF0C9')]
        fa_Bars,
        /// <summary>
        /// The numbered battery members count down in code point as the digit goes up: Battery0 is
        /// F244 and Battery4 is F240. Each of these five characters is declared a second time under
        /// a word name, so F244 is also fa_BatteryEmpty and F240 is also fa_BatteryFull.
        /// </summary>
        [Description(Text = '\uF244')]
        fa_Battery0,
        [Description(Text = '\uF243')]
        fa_Battery1,
        [Description(Text = '\uF242')]
        fa_Battery2,
        [Description(Text = '\uF241')]
        fa_Battery3,
        [Description(Text = '\uF240')]
        fa_Battery4,
        /// <summary>
        /// The word-named battery members repeat the numbered ones. Empty is F244 like Battery0,
        /// Full is F240 like Battery4, Half is F242 like Battery2, Quarter is F243 like Battery1,
        /// and ThreeQuarters is F241 like Battery3.
        /// </summary>
        [Description(Text = '\uF244')]
        fa_BatteryEmpty,
        [Description(Text = '\uF240')]
        fa_BatteryFull,
        [Description(Text = '\uF242')]
        fa_BatteryHalf,
        [Description(Text = '\uF243')]
        fa_BatteryQuarter,
        [Description(Text = '\uF241')]
        fa_BatteryThreeQuarters,
        /// <summary>
        /// fa_Bed is F236, the same as fa_Hotel. talrarel_Bed is a different member with E905, and
        /// md_Hotel has E53A, so a matching word across prefixes does not imply a shared character;
        /// only the attribute values decide.
        /// </summary>
        [Description(Text = '\uF236')]
        fa_Bed,
        [Description(Text = '\uF0FC')]
        fa_Beer,
        [Description(Text = '\uF1B4')]
        fa_Behance,
        [Description(Text = '\uF1B5')]
        fa_BehanceSquare,
        [Description(Text = '\uF0F3')]
        fa_Bell,
        [Description(Text = '\uF0A2')]
        fa_BellO,
        [Description(Text = '\uF1F6')]
        fa_BellSlash,
        [Description(Text = '\uF1F6')]
        fa_BellSlashO,
        [Description(Text = '\uF206')]
        fa_Bicycle,
        [Description(Text = '\uF1E5')]
        fa_Binoculars,
        [Description(Text = '\uF1FD')]
        fa_BirthdayCake,
        [Description(Text = '\uF171')]
        fa_Bitbucket,
        [Description(Text = '\uF172')]
        fa_BitbucketSquare,
        [Description(Text = '\uF15A')]
        fa_Bitcoin,
        [Description(Text = '\uF27E')]
        fa_BlackTie,
        [Description(Text = '\uF29D')]
        fa_Blind,
        [Description(Text = '\uF293')]
        fa_Bluetooth,
        [Description(Text = '\uF294')]
        fa_BluetoothB,
        [Description(Text = '\uF032')]
        fa_Bold,
        /// <summary>
        /// fa_Bolt and fa_Flash both map to F0E7. md_Flash_Auto, md_Flash_Off and md_Flash_On are
        /// separate characters, E3E5 to E3E7, in their own set.
        /// </summary>
        [Description(Text = '\uF0E7')]
        fa_Bolt,
        [Description(Text = '\uF1E2')]
        fa_Bomb,
        [Description(Text = '\uF02D')]
        fa_Book,
        [Description(Text = '\uF02E')]
        fa_Bookmark,
        [Description(Text = '\uF097')]
        fa_BookmarkO,
        [Description(Text = '\uF2A1')]
        fa_Braille,
        [Description(Text = '\uF0B1')]
        fa_Briefcase,
        [Description(Text = '\uF15A')]
        fa_Btc,
        [Description(Text = '\uF188')]
        fa_Bug,
        [Description(Text = '\uF1AD')]
        fa_Building,
        [Description(Text = '\uF0F7')]
        fa_BuildingO,
        [Description(Text = '\uF0A1')]
        fa_Bullhorn,
        [Description(Text = '\uF140')]
        fa_Bullseye,
        [Description(Text = '\uF207')]
        fa_Bus,
        [Description(Text = '\uF20D')]
        fa_Buysellads,
        /// <summary>
        /// fa_Cab shares F1BA with fa_Taxi. This member's value is 98 and fa_Taxi's is 623, so both
        /// integers lead to the same char.
        /// </summary>
        [Description(Text = '\uF1BA')]
        fa_Cab,
        [Description(Text = '\uF1EC')]
        fa_Calculator,
        /// <summary>
        /// fa_Calendar is F073, while the outlined calendar variants take F133 and F271 to F274.
        /// None of them equals talrarel_Calendar at E64A or md_Event at E878.
        /// </summary>
        [Description(Text = '\uF073')]
        fa_Calendar,
        [Description(Text = '\uF274')]
        fa_CalendarCheckO,
        [Description(Text = '\uF272')]
        fa_CalendarMinusO,
        [Description(Text = '\uF133')]
        fa_CalendarO,
        [Description(Text = '\uF271')]
        fa_CalendarPlusO,
        [Description(Text = '\uF273')]
        fa_CalendarTimesO,
        [Description(Text = '\uF030')]
        fa_Camera,
        [Description(Text = '\uF083')]
        fa_CameraRetro,
        [Description(Text = '\uF1B9')]
        fa_Car,
        [Description(Text = '\uF0D7')]
        fa_CaretDown,
        [Description(Text = '\uF0D9')]
        fa_CaretLeft,
        [Description(Text = '\uF0DA')]
        fa_CaretRight,
        /// <summary>
        /// The four CaretSquareO members are declared again under Toggle names. Down and ToggleDown
        /// are F150, Up and ToggleUp F151, Right and ToggleRight F152, and Left and ToggleLeft
        /// F191. Left sits at F191 while the other three are consecutive, so no fixed offset from
        /// one direction gives another.
        /// </summary>
        [Description(Text = '\uF150')]
        fa_CaretSquareODown,
        [Description(Text = '\uF191')]
        fa_CaretSquareOLeft,
        [Description(Text = '\uF152')]
        fa_CaretSquareORight,
        [Description(Text = '\uF151')]
        fa_CaretSquareOUp,
        [Description(Text = '\uF0D8')]
        fa_CaretUp,
        [Description(Text = '\uF218')]
        fa_CartArrowDown,
        [Description(Text = '\uF217')]
        fa_CartPlus,
        [Description(Text = '\uF20A')]
        fa_Cc,
        [Description(Text = '\uF1F3')]
        fa_CcAmex,
        [Description(Text = '\uF24C')]
        fa_CcDinersClub,
        [Description(Text = '\uF1F2')]
        fa_CcDiscover,
        [Description(Text = '\uF24B')]
        fa_CcJcb,
        [Description(Text = '\uF1F1')]
        fa_CcMastercard,
        [Description(Text = '\uF1F4')]
        fa_CcPaypal,
        [Description(Text = '\uF1F5')]
        fa_CcStripe,
        [Description(Text = '\uF1F0')]
        fa_CcVisa,
        [Description(Text = '\uF0A3')]
        fa_Certificate,
        /// <summary>
        /// fa_Chain and fa_Link are both F0C1, and the next member, fa_ChainBroken, shares F127
        /// with fa_Unlink.
        /// </summary>
        [Description(Text = '\uF0C1')]
        fa_Chain,
        [Description(Text = '\uF127')]
        fa_ChainBroken,
        [Description(Text = '\uF00C')]
        fa_Check,
        [Description(Text = '\uF058')]
        fa_CheckCircle,
        [Description(Text = '\uF05D')]
        fa_CheckCircleO,
        [Description(Text = '\uF14A')]
        fa_CheckSquaref14a,
        [Description(Text = '\uF046')]
        fa_CheckSquareO,
        [Description(Text = '\uF13A')]
        fa_ChevronCircleDown,
        [Description(Text = '\uF137')]
        fa_ChevronCircleLeft,
        [Description(Text = '\uF138')]
        fa_ChevronCircleRight,
        [Description(Text = '\uF139')]
        fa_ChevronCircleUp,
        [Description(Text = '\uF078')]
        fa_ChevronDown,
        [Description(Text = '\uF053')]
        fa_ChevronLeft,
        [Description(Text = '\uF054')]
        fa_ChevronRight,
        [Description(Text = '\uF077')]
        fa_ChevronUp,
        [Description(Text = '\uF1AE')]
        fa_Child,
        [Description(Text = '\uF268')]
        fa_Chrome,
        /// <summary>
        /// fa_Circle is F111 and fa_CircleO is F10C, but fa_CircleONotch and fa_CircleThin jump to
        /// F1CE and F1DB. These four circle members all have different characters.
        /// </summary>
        [Description(Text = '\uF111')]
        fa_Circle,
        [Description(Text = '\uF10C')]
        fa_CircleO,
        [Description(Text = '\uF1CE')]
        fa_CircleONotch,
        [Description(Text = '\uF1DB')]
        fa_CircleThin,
        /// <summary>
        /// fa_Clipboard and fa_Paste map to the same F0EA.
        /// </summary>
        [Description(Text = '\uF0EA')]
        fa_Clipboard,
        [Description(Text = '\uF017')]
        fa_ClockO,
        [Description(Text = '\uF24D')]
        fa_Clone,
        /// <summary>
        /// F00D is the character of three members: fa_Close at value 153, fa_Remove at 511 and
        /// fa_Times at 639. Casting any of those integers to IconSet gives a different member name,
        /// yet all three read back the same character.
        /// </summary>
        [Description(Text = '\uF00D')]
        fa_Close,
        [Description(Text = '\uF0C2')]
        fa_Cloud,
        [Description(Text = '\uF0ED')]
        fa_CloudDownload,
        [Description(Text = '\uF0EE')]
        fa_CloudUpload,
        /// <summary>
        /// F157 has four names in the fa_ run: fa_Cny, fa_Jpy, fa_Rmb and fa_Yen. Other currency
        /// members pair up the same way, for example fa_Eur and fa_Euro on F153, and fa_Dollar and
        /// fa_Usd on F155.
        /// </summary>
        [Description(Text = '\uF157')]
        fa_Cny,
        [Description(Text = '\uF121')]
        fa_Code,
        [Description(Text = '\uF126')]
        fa_CodeFork,
        [Description(Text = '\uF126')]
        fa_Codepen,
        [Description(Text = '\uF284')]
        fa_Codiepie,
        [Description(Text = '\uF0F4')]
        fa_Coffee,
        /// <summary>
        /// fa_Cog shares F013 with fa_Gear, and fa_Cogs shares F085 with fa_Gears. md_Settings is a
        /// separate E8B8.
        /// </summary>
        [Description(Text = '\uF013')]
        fa_Cog,
        [Description(Text = '\uF085')]
        fa_Cogs,
        [Description(Text = '\uF0DB')]
        fa_Columns,
        [Description(Text = '\uF075')]
        fa_Comment,
        [Description(Text = '\uF0E5')]
        fa_CommentO,
        [Description(Text = '\uF27A')]
        fa_Commenting,
        [Description(Text = '\uF27B')]
        fa_CommentingO,
        [Description(Text = '\uF086')]
        fa_Comments,
        [Description(Text = '\uF0E6')]
        fa_CommentsO,
        [Description(Text = '\uF14E')]
        fa_Compass,
        [Description(Text = '\uF066')]
        fa_Compress,
        [Description(Text = '\uF20E')]
        fa_Connectdevelop,
        [Description(Text = '\uF26D')]
        fa_Contao,
        /// <summary>
        /// fa_Copy and fa_FilesO are both F0C5. talrarel_Copy is E640 and md_Content_Copy is E14D,
        /// so the three copy names under three prefixes give three different characters.
        /// </summary>
        [Description(Text = '\uF0C5')]
        fa_Copy,
        [Description(Text = '\uF1F9')]
        fa_Copyright,
        [Description(Text = '\uF25E')]
        fa_CreativeCommons,
        [Description(Text = '\uF09D')]
        fa_CreditCard,
        [Description(Text = '\uF283')]
        fa_CreditCardAlt,
        [Description(Text = '\uF125')]
        fa_Crop,
        [Description(Text = '\uF05B')]
        fa_Crosshairs,
        [Description(Text = '\uF13C')]
        fa_Css3,
        [Description(Text = '\uF1B2')]
        fa_Cube,
        [Description(Text = '\uF1B3')]
        fa_Cubes,
        /// <summary>
        /// fa_Cut shares F0C4 with fa_Scissors. fa_Dashboard, two members below, is F0E4, which
        /// fa_Tachometer also uses.
        /// </summary>
        [Description(Text = '\uF0C4')]
        fa_Cut,
        [Description(Text = '\uF0F5')]
        fa_Cutlery,
        [Description(Text = '\uF0E4')]
        fa_Dashboard,
        [Description(Text = '\uF210')]
        fa_Dashcube,
        [Description(Text = '\uF1C0')]
        fa_Database,
        /// <summary>
        /// F2A4 is shared by three members, fa_Deaf, fa_Deafness and fa_HardOfHearing, at values
        /// 191, 192 and 331.
        /// </summary>
        [Description(Text = '\uF2A4')]
        fa_Deaf,
        [Description(Text = '\uF2A4')]
        fa_Deafness,
        /// <summary>
        /// fa_Dedent and fa_Outdent are both F03B, while fa_Indent has its own F03C.
        /// </summary>
        [Description(Text = '\uF03B')]
        fa_Dedent,
        [Description(Text = '\uF1A5')]
        fa_Delicious,
        [Description(Text = '\uF108')]
        fa_Desktop,
        [Description(Text = '\uF1BD')]
        fa_Deviantart,
        [Description(Text = '\uF219')]
        fa_Diamond,
        [Description(Text = '\uF1A6')]
        fa_Digg,
        /// <summary>
        /// fa_Dollar and fa_Usd share F155. md_Attach_Money is E227 and is not linked to either.
        /// </summary>
        [Description(Text = '\uF155')]
        fa_Dollar,
        [Description(Text = '\uF192')]
        fa_DotCircleO,
        [Description(Text = '\uF019')]
        fa_Download,
        [Description(Text = '\uF17D')]
        fa_Dribbble,
        [Description(Text = '\uF16B')]
        fa_Dropbox,
        [Description(Text = '\uF1A9')]
        fa_Drupal,
        [Description(Text = '\uF282')]
        fa_Edge,
        /// <summary>
        /// fa_Edit is F044, the same character as fa_PencilSquareO. fa_PencilSquare without the O
        /// is F14B and fa_Pencil is F040.
        /// </summary>
        [Description(Text = '\uF044')]
        fa_Edit,
        [Description(Text = '\uF052')]
        fa_Eject,
        [Description(Text = '\uF141')]
        fa_EllipsisH,
        [Description(Text = '\uF142')]
        fa_EllipsisV,
        [Description(Text = '\uF1D1')]
        fa_Empire,
        [Description(Text = '\uF0E0')]
        fa_Envelope,
        [Description(Text = '\uF003')]
        fa_EnvelopeO,
        [Description(Text = '\uF199')]
        fa_EnvelopeSquare,
        [Description(Text = '\uF299')]
        fa_Envira,
        [Description(Text = '\uF12D')]
        fa_Eraser,
        /// <summary>
        /// fa_Eur and fa_Euro are both F153. md_Euro_Symbol is E926, a code point that
        /// talrarel_User_Logged_Out also uses. The md_ euro character is therefore ambiguous across
        /// sets, while this fa_ one is not.
        /// </summary>
        [Description(Text = '\uF153')]
        fa_Eur,
        [Description(Text = '\uF153')]
        fa_Euro,
        [Description(Text = '\uF0EC')]
        fa_Exchange,
        [Description(Text = '\uF12A')]
        fa_Exclamation,
        [Description(Text = '\uF06A')]
        fa_ExclamationCircle,
        /// <summary>
        /// fa_ExclamationTriangle and fa_Warning share F071. md_Warning is E002 and
        /// md_Report_Problem is E8B2, so the word Warning maps to a different character under each
        /// prefix.
        /// </summary>
        [Description(Text = '\uF071')]
        fa_ExclamationTriangle,
        [Description(Text = '\uF065')]
        fa_Expand,
        [Description(Text = '\uF23E')]
        fa_Expeditedssl,
        [Description(Text = '\uF08E')]
        fa_ExternalLink,
        [Description(Text = '\uF14C')]
        fa_ExternalLinkSquare,
        [Description(Text = '\uF06E')]
        fa_Eye,
        [Description(Text = '\uF070')]
        fa_EyeSlash,
        [Description(Text = '\uF1FB')]
        fa_Eyedropper,
        [Description(Text = '\uF2B4')]
        fa_Fa,
        [Description(Text = '\uF09A')]
        fa_Facebook,
        [Description(Text = '\uF09A')]
        fa_FacebookF,
        [Description(Text = '\uF230')]
        fa_FacebookOfficial,
        [Description(Text = '\uF082')]
        fa_FacebookSquare,
        [Description(Text = '\uF049')]
        fa_FastBackward,
        [Description(Text = '\uF050')]
        fa_FastForward,
        [Description(Text = '\uF1AC')]
        fa_Fax,
        /// <summary>
        /// fa_Feed and fa_Rss share F09E, while fa_RssSquare is a distinct F143.
        /// </summary>
        [Description(Text = '\uF09E')]
        fa_Feed,
        [Description(Text = '\uF182')]
        fa_Female,
        [Description(Text = '\uF0FB')]
        fa_FighterJet,
        [Description(Text = '\uF15B')]
        fa_File,
        /// <summary>
        /// Several file members double up. ArchiveO and ZipO are F1C6, AudioO and SoundO are F1C7,
        /// MovieO and VideoO are F1C8, and ImageO, PhotoO and PictureO are all F1C5.
        /// </summary>
        [Description(Text = '\uF1C6')]
        fa_FileArchiveO,
        [Description(Text = '\uF1C7')]
        fa_FileAudioO,
        [Description(Text = '\uF1C9')]
        fa_FileCodeO,
        [Description(Text = '\uF1C3')]
        fa_FileExcelO,
        [Description(Text = '\uF1C5')]
        fa_FileImageO,
        [Description(Text = '\uF1C8')]
        fa_FileMovieO,
        [Description(Text = '\uF016')]
        fa_FileO,
        [Description(Text = '\uF1C1')]
        fa_FilePdfO,
        [Description(Text = '\uF1C5')]
        fa_FilePhotoO,
        [Description(Text = '\uF1C5')]
        fa_FilePictureO,
        [Description(Text = '\uF1C4')]
        fa_FilePowerpointO,
        [Description(Text = '\uF1C7')]
        fa_FileSoundO,
        /// <summary>
        /// fa_FileText is F15C while fa_FileTextO is F0F6. The O variant of a name is not a fixed
        /// step away from the plain one, so each must be read from its own attribute.
        /// </summary>
        [Description(Text = '\uF15C')]
        fa_FileText,
        [Description(Text = '\uF0F6')]
        fa_FileTextO,
        [Description(Text = '\uF1C8')]
        fa_FileVideoO,
        [Description(Text = '\uF1C2')]
        fa_FileWordO,
        [Description(Text = '\uF1C6')]
        fa_FileZipO,
        [Description(Text = '\uF0C5')]
        fa_FilesO,
        [Description(Text = '\uF008')]
        fa_Film,
        [Description(Text = '\uF0B0')]
        fa_Filter,
        [Description(Text = '\uF06D')]
        fa_Fire,
        [Description(Text = '\uF134')]
        fa_FireExtinguisher,
        [Description(Text = '\uF269')]
        fa_Firefox,
        [Description(Text = '\uF2B0')]
        fa_FirstOrder,
        [Description(Text = '\uF024')]
        fa_Flag,
        [Description(Text = '\uF11E')]
        fa_FlagCheckered,
        [Description(Text = '\uF11D')]
        fa_FlagO,
        [Description(Text = '\uF0E7')]
        fa_Flash,
        [Description(Text = '\uF0C3')]
        fa_Flask,
        [Description(Text = '\uF16E')]
        fa_Flickr,
        /// <summary>
        /// fa_FloppyO and fa_Save both map to F0C7. talrarel_Save is E622 and talrarel_Save_Alt is
        /// E623; E623 is also md_Sd_Card.
        /// </summary>
        [Description(Text = '\uF0C7')]
        fa_FloppyO,
        [Description(Text = '\uF07B')]
        fa_Folder,
        [Description(Text = '\uF114')]
        fa_FolderO,
        [Description(Text = '\uF07C')]
        fa_FolderOpen,
        [Description(Text = '\uF115')]
        fa_FolderOpenO,
        [Description(Text = '\uF031')]
        fa_Font,
        [Description(Text = '\uF2B4')]
        fa_FontAwesome,
        [Description(Text = '\uF280')]
        fa_Fonticons,
        [Description(Text = '\uF286')]
        fa_FortAwesome,
        [Description(Text = '\uF211')]
        fa_Forumbee,
        [Description(Text = '\uF04E')]
        fa_Forward,
        [Description(Text = '\uF180')]
        fa_Foursquare,
        [Description(Text = '\uF119')]
        fa_FrownO,
        /// <summary>
        /// fa_FutbolO shares F1E3 with fa_SoccerBallO.
        /// </summary>
        [Description(Text = '\uF1E3')]
        fa_FutbolO,
        [Description(Text = '\uF11B')]
        fa_Gamepad,
        /// <summary>
        /// fa_Gavel and fa_Legal share F0E3. md_Gavel is E90E, which talrarel_Explore_Property also
        /// uses, so of the two gavel characters only the fa_ one belongs to a single set.
        /// </summary>
        [Description(Text = '\uF0E3')]
        fa_Gavel,
        [Description(Text = '\uF154')]
        fa_Gbp,
        [Description(Text = '\uF1D1')]
        fa_Ge,
        [Description(Text = '\uF013')]
        fa_Gear,
        [Description(Text = '\uF085')]
        fa_Gears,
        [Description(Text = '\uF22D')]
        fa_Genderless,
        [Description(Text = '\uF265')]
        fa_GetPocket,
        [Description(Text = '\uF260')]
        fa_Gg,
        [Description(Text = '\uF261')]
        fa_GgCircle,
        [Description(Text = '\uF06B')]
        fa_Gift,
        [Description(Text = '\uF1D3')]
        fa_Git,
        [Description(Text = '\uF1D2')]
        fa_GitSquare,
        [Description(Text = '\uF09B')]
        fa_Github,
        [Description(Text = '\uF113')]
        fa_GithubAlt,
        [Description(Text = '\uF092')]
        fa_GithubSquare,
        [Description(Text = '\uF296')]
        fa_Gitlab,
        [Description(Text = '\uF184')]
        fa_Gittip,
        /// <summary>
        /// fa_Glass holds F000, the lowest fa_ code point, yet its enum value is 303, its position
        /// in the list. Code that needs the character has to read the attribute. Casting the member
        /// to int gives 303, and casting it to char gives (char)303, not F000.
        /// </summary>
        [Description(Text = '\uF000')]
        fa_Glass,
        [Description(Text = '\uF2A5')]
        fa_Glide,
        [Description(Text = '\uF2A6')]
        fa_GlideG,
        [Description(Text = '\uF0AC')]
        fa_Globe,
        [Description(Text = '\uF1A0')]
        fa_Google,
        [Description(Text = '\uF0D5')]
        fa_GooglePlus,
        [Description(Text = '\uF2B3')]
        fa_GooglePlusCircle,
        [Description(Text = '\uF2B3')]
        fa_GooglePlusOfficial,
        [Description(Text = '\uF0D4')]
        fa_GooglePlusSquare,
        [Description(Text = '\uF1EE')]
        fa_GoogleWallet,
        [Description(Text = '\uF19D')]
        fa_GraduationCap,
        [Description(Text = '\uF184')]
        fa_Gratipay,
        /// <summary>
        /// fa_Group and fa_Users are both F0C0. fa_User is F007 and talrarel_User is E619, three
        /// separate characters.
        /// </summary>
        [Description(Text = '\uF0C0')]
        fa_Group,
        [Description(Text = '\uF0FD')]
        fa_HSquare,
        [Description(Text = '\uF1D4')]
        fa_HackerNews,
        /// <summary>
        /// fa_HandGrabO and fa_HandRockO share F255, and fa_HandPaperO and fa_HandStopO share F256.
        /// The other hand members each have a character of their own.
        /// </summary>
        [Description(Text = '\uF255')]
        fa_HandGrabO,
        [Description(Text = '\uF258')]
        fa_HandLizardO,
        [Description(Text = '\uF0A7')]
        fa_HandODown,
        [Description(Text = '\uF0A5')]
        fa_HandOLeft,
        [Description(Text = '\uF0A4')]
        fa_HandORight,
        [Description(Text = '\uF0A6')]
        fa_HandOUp,
        [Description(Text = '\uF256')]
        fa_HandPaperO,
        [Description(Text = '\uF25B')]
        fa_HandPeaceO,
        [Description(Text = '\uF25A')]
        fa_HandPointerO,
        [Description(Text = '\uF255')]
        fa_HandRockO,
        [Description(Text = '\uF257')]
        fa_HandScissorsO,
        [Description(Text = '\uF259')]
        fa_HandSpockO,
        [Description(Text = '\uF256')]
        fa_HandStopO,
        [Description(Text = '\uF2A4')]
        fa_HardOfHearing,
        [Description(Text = '\uF292')]
        fa_Hashtag,
        [Description(Text = '\uF0A0')]
        fa_HddO,
        [Description(Text = '\uF1DC')]
        fa_Header,
        [Description(Text = '\uF025')]
        fa_Headphones,
        [Description(Text = '\uF004')]
        fa_Heart,
        [Description(Text = '\uF08A')]
        fa_HeartO,
        [Description(Text = '\uF21E')]
        fa_Heartbeat,
        [Description(Text = '\uF1DA')]
        fa_History,
        [Description(Text = '\uF015')]
        fa_Home,
        [Description(Text = '\uF0F8')]
        fa_HospitalO,
        /// <summary>
        /// fa_Hotel repeats F236 from fa_Bed. Its value is 342, against 64 for fa_Bed.
        /// </summary>
        [Description(Text = '\uF236')]
        fa_Hotel,
        /// <summary>
        /// Plain fa_Hourglass is F254 and fa_HourglassO is F250. The numbered and named members
        /// pair up: Hourglass1 and HourglassStart on F251, Hourglass2 and HourglassHalf on F252,
        /// and Hourglass3 and HourglassEnd on F253.
        /// </summary>
        [Description(Text = '\uF254')]
        fa_Hourglass,
        [Description(Text = '\uF251')]
        fa_Hourglass1,
        [Description(Text = '\uF252')]
        fa_Hourglass2,
        [Description(Text = '\uF253')]
        fa_Hourglass3,
        [Description(Text = '\uF253')]
        fa_HourglassEnd,
        [Description(Text = '\uF252')]
        fa_HourglassHalf,
        [Description(Text = '\uF250')]
        fa_HourglassO,
        [Description(Text = '\uF251')]
        fa_HourglassStart,
        [Description(Text = '\uF27C')]
        fa_Houzz,
        [Description(Text = '\uF13B')]
        fa_Html5,
        [Description(Text = '\uF246')]
        fa_ICursor,
        /// <summary>
        /// fa_Ils, fa_Shekel and fa_Sheqel are three names for F20B.
        /// </summary>
        [Description(Text = '\uF20B')]
        fa_Ils,
        /// <summary>
        /// fa_Image, fa_Photo and fa_PictureO all map to F03E. md_Image is E3F4 and md_Photo is
        /// E410, two different characters under that prefix.
        /// </summary>
        [Description(Text = '\uF03E')]
        fa_Image,
        [Description(Text = '\uF01C')]
        fa_Inbox,
        [Description(Text = '\uF03C')]
        fa_Indent,
        [Description(Text = '\uF275')]
        fa_Industry,
        [Description(Text = '\uF129')]
        fa_Info,
        [Description(Text = '\uF05A')]
        fa_InfoCircle,
        /// <summary>
        /// fa_Inr and fa_Rupee share F156.
        /// </summary>
        [Description(Text = '\uF156')]
        fa_Inr,
        [Description(Text = '\uF16D')]
        fa_Instagram,
        [Description(Text = '\uF19C')]
        fa_Institution,
        [Description(Text = '\uF26B')]
        fa_InternetExplorer,
        /// <summary>
        /// fa_Intersex and fa_Transgender share F224, while fa_TransgenderAlt is F225.
        /// </summary>
        [Description(Text = '\uF224')]
        fa_Intersex,
        [Description(Text = '\uF208')]
        fa_Ioxhost,
        [Description(Text = '\uF033')]
        fa_Italic,
        [Description(Text = '\uF1AA')]
        fa_Joomla,
        [Description(Text = '\uF157')]
        fa_Jpy,
        [Description(Text = '\uF1CC')]
        fa_Jsfiddle,
        [Description(Text = '\uF084')]
        fa_Key,
        [Description(Text = '\uF11C')]
        fa_KeyboardO,
        /// <summary>
        /// fa_Krw and fa_Won share F159.
        /// </summary>
        [Description(Text = '\uF159')]
        fa_Krw,
        [Description(Text = '\uF1AB')]
        fa_Language,
        [Description(Text = '\uF109')]
        fa_Laptop,
        [Description(Text = '\uF202')]
        fa_Lastfm,
        [Description(Text = '\uF203')]
        fa_LastfmSquare,
        [Description(Text = '\uF06C')]
        fa_Leaf,
        [Description(Text = '\uF212')]
        fa_Leanpub,
        [Description(Text = '\uF0E3')]
        fa_Legal,
        [Description(Text = '\uF094')]
        fa_LemonO,
        [Description(Text = '\uF149')]
        fa_LevelDown,
        [Description(Text = '\uF148')]
        fa_LevelUp,
        /// <summary>
        /// F1CD is carried by five members: fa_LifeBouy, fa_LifeBuoy, fa_LifeRing and fa_LifeSaver
        /// here, at values 384 to 387, and fa_Support at 616. The two spellings Bouy and Buoy are
        /// separate names for the same character.
        /// </summary>
        [Description(Text = '\uF1CD')]
        fa_LifeBouy,
        [Description(Text = '\uF1CD')]
        fa_LifeBuoy,
        [Description(Text = '\uF1CD')]
        fa_LifeRing,
        [Description(Text = '\uF1CD')]
        fa_LifeSaver,
        [Description(Text = '\uF0EB')]
        fa_LightbulbO,
        [Description(Text = '\uF201')]
        fa_LineChart,
        [Description(Text = '\uF0C1')]
        fa_Link,
        [Description(Text = '\uF0E1')]
        fa_Linkedin,
        [Description(Text = '\uF08C')]
        fa_LinkedinSquare,
        [Description(Text = '\uF17C')]
        fa_Linux,
        [Description(Text = '\uF03A')]
        fa_List,
        [Description(Text = '\uF022')]
        fa_ListAlt,
        [Description(Text = '\uF0CB')]
        fa_ListOl,
        [Description(Text = '\uF0CA')]
        fa_ListUl,
        [Description(Text = '\uF124')]
        fa_LocationArrow,
        [Description(Text = '\uF023')]
        fa_Lock,
        [Description(Text = '\uF175')]
        fa_LongArrowDown,
        [Description(Text = '\uF177')]
        fa_LongArrowLeft,
        [Description(Text = '\uF178')]
        fa_LongArrowRight,
        [Description(Text = '\uF176')]
        fa_LongArrowUp,
        [Description(Text = '\uF2A8')]
        fa_LowVision,
        [Description(Text = '\uF0D0')]
        fa_Magic,
        [Description(Text = '\uF076')]
        fa_Magnet,
        /// <summary>
        /// fa_MailForward shares F064 with fa_Share, fa_MailReply shares F112 with fa_Reply, and
        /// fa_MailReplyAll shares F122 with fa_ReplyAll.
        /// </summary>
        [Description(Text = '\uF064')]
        fa_MailForward,
        [Description(Text = '\uF112')]
        fa_MailReply,
        [Description(Text = '\uF122')]
        fa_MailReplyAll,
        [Description(Text = '\uF183')]
        fa_Male,
        [Description(Text = '\uF279')]
        fa_Map,
        [Description(Text = '\uF041')]
        fa_MapMarker,
        [Description(Text = '\uF278')]
        fa_MapO,
        [Description(Text = '\uF276')]
        fa_MapPin,
        [Description(Text = '\uF277')]
        fa_MapSigns,
        [Description(Text = '\uF222')]
        fa_Mars,
        [Description(Text = '\uF227')]
        fa_MarsDouble,
        [Description(Text = '\uF229')]
        fa_MarsStroke,
        [Description(Text = '\uF22B')]
        fa_MarsStrokeH,
        [Description(Text = '\uF22A')]
        fa_MarsStrokeV,
        [Description(Text = '\uF136')]
        fa_Maxcdn,
        [Description(Text = '\uF20C')]
        fa_Meanpath,
        [Description(Text = '\uF23A')]
        fa_Medium,
        [Description(Text = '\uF0FA')]
        fa_Medkit,
        [Description(Text = '\uF11A')]
        fa_MehO,
        [Description(Text = '\uF223')]
        fa_Mercury,
        [Description(Text = '\uF130')]
        fa_Microphone,
        [Description(Text = '\uF131')]
        fa_MicrophoneSlash,
        [Description(Text = '\uF068')]
        fa_Minus,
        [Description(Text = '\uF056')]
        fa_MinusCircle,
        [Description(Text = '\uF146')]
        fa_MinusSquare,
        [Description(Text = '\uF147')]
        fa_MinusSquareO,
        [Description(Text = '\uF289')]
        fa_Mixcloud,
        /// <summary>
        /// fa_Mobile and fa_MobilePhone are both F10B.
        /// </summary>
        [Description(Text = '\uF10B')]
        fa_Mobile,
        [Description(Text = '\uF10B')]
        fa_MobilePhone,
        [Description(Text = '\uF285')]
        fa_Modx,
        [Description(Text = '\uF0D6')]
        fa_Money,
        [Description(Text = '\uF186')]
        fa_MoonO,
        /// <summary>
        /// fa_MortarBoard repeats F19D from fa_GraduationCap.
        /// </summary>
        [Description(Text = '\uF19D')]
        fa_MortarBoard,
        [Description(Text = '\uF21C')]
        fa_Motorcycle,
        [Description(Text = '\uF245')]
        fa_MousePointer,
        [Description(Text = '\uF001')]
        fa_Music,
        [Description(Text = '\uF0C9')]
        fa_Navicon,
        [Description(Text = '\uF22C')]
        fa_Neuter,
        [Description(Text = '\uF1EA')]
        fa_NewspaperO,
        [Description(Text = '\uF247')]
        fa_ObjectGroup,
        [Description(Text = '\uF248')]
        fa_ObjectUngroup,
        [Description(Text = '\uF263')]
        fa_Odnoklassniki,
        [Description(Text = '\uF264')]
        fa_OdnoklassnikiSquare,
        [Description(Text = '\uF23D')]
        fa_Opencart,
        [Description(Text = '\uF19B')]
        fa_Openid,
        [Description(Text = '\uF26A')]
        fa_Opera,
        [Description(Text = '\uF23C')]
        fa_OptinMonster,
        [Description(Text = '\uF03B')]
        fa_Outdent,
        [Description(Text = '\uF18C')]
        fa_Pagelines,
        [Description(Text = '\uF1FC')]
        fa_PaintBrush,
        /// <summary>
        /// fa_PaperPlane and fa_Send share F1D8, and fa_PaperPlaneO and fa_SendO share F1D9.
        /// md_Send is E163 and has no tie to these.
        /// </summary>
        [Description(Text = '\uF1D8')]
        fa_PaperPlane,
        [Description(Text = '\uF1D9')]
        fa_PaperPlaneO,
        [Description(Text = '\uF0C6')]
        fa_Paperclip,
        [Description(Text = '\uF1DD')]
        fa_Paragraph,
        [Description(Text = '\uF0EA')]
        fa_Paste,
        [Description(Text = '\uF04C')]
        fa_Pause,
        [Description(Text = '\uF28B')]
        fa_PauseCircle,
        [Description(Text = '\uF28C')]
        fa_PauseCircleO,
        [Description(Text = '\uF1B0')]
        fa_Paw,
        [Description(Text = '\uF1ED')]
        fa_Paypal,
        [Description(Text = '\uF040')]
        fa_Pencil,
        [Description(Text = '\uF14B')]
        fa_PencilSquare,
        [Description(Text = '\uF044')]
        fa_PencilSquareO,
        [Description(Text = '\uF295')]
        fa_Percent,
        [Description(Text = '\uF095')]
        fa_Phone,
        [Description(Text = '\uF098')]
        fa_PhoneSquare,
        [Description(Text = '\uF03E')]
        fa_Photo,
        [Description(Text = '\uF03E')]
        fa_PictureO,
        [Description(Text = '\uF200')]
        fa_PieChart,
        [Description(Text = '\uF2AE')]
        fa_PiedPiper,
        [Description(Text = '\uF1A8')]
        fa_PiedPiperAlt,
        [Description(Text = '\uF1A7')]
        fa_PiedPiperPp,
        [Description(Text = '\uF0D2')]
        fa_Pinterest,
        [Description(Text = '\uF231')]
        fa_PinterestP,
        [Description(Text = '\uF0D3')]
        fa_PinterestSquare,
        [Description(Text = '\uF072')]
        fa_Plane,
        [Description(Text = '\uF04B')]
        fa_Play,
        [Description(Text = '\uF144')]
        fa_PlayCircle,
        [Description(Text = '\uF01D')]
        fa_PlayCircleO,
        [Description(Text = '\uF1E6')]
        fa_Plug,
        [Description(Text = '\uF067')]
        fa_Plus,
        [Description(Text = '\uF055')]
        fa_PlusCircle,
        [Description(Text = '\uF0FE')]
        fa_PlusSquare,
        [Description(Text = '\uF196')]
        fa_PlusSquareO,
        [Description(Text = '\uF011')]
        fa_PowerOff,
        [Description(Text = '\uF02F')]
        fa_Print,
        [Description(Text = '\uF288')]
        fa_ProductHunt,
        [Description(Text = '\uF12E')]
        fa_PuzzlePiece,
        [Description(Text = '\uF1D6')]
        fa_Qq,
        [Description(Text = '\uF029')]
        fa_Qrcode,
        [Description(Text = '\uF128')]
        fa_Question,
        [Description(Text = '\uF059')]
        fa_QuestionCircle,
        [Description(Text = '\uF29C')]
        fa_QuestionCircleO,
        [Description(Text = '\uF10D')]
        fa_QuoteLeft,
        [Description(Text = '\uF10E')]
        fa_QuoteRight,
        /// <summary>
        /// fa_Ra, fa_Rebel and fa_Resistance all carry F1D0.
        /// </summary>
        [Description(Text = '\uF1D0')]
        fa_Ra,
        [Description(Text = '\uF074')]
        fa_Random,
        [Description(Text = '\uF1D0')]
        fa_Rebel,
        [Description(Text = '\uF1B8')]
        fa_Recycle,
        [Description(Text = '\uF1A1')]
        fa_Reddit,
        [Description(Text = '\uF281')]
        fa_RedditAlien,
        [Description(Text = '\uF1A2')]
        fa_RedditSquare,
        [Description(Text = '\uF021')]
        fa_Refresh,
        [Description(Text = '\uF25D')]
        fa_Registered,
        [Description(Text = '\uF00D')]
        fa_Remove,
        [Description(Text = '\uF18B')]
        fa_Renren,
        [Description(Text = '\uF0C9')]
        fa_Reorder,
        /// <summary>
        /// fa_Repeat and fa_RotateRight share F01E. fa_RotateLeft and fa_Undo share F0E2.
        /// </summary>
        [Description(Text = '\uF01E')]
        fa_Repeat,
        [Description(Text = '\uF112')]
        fa_Reply,
        [Description(Text = '\uF122')]
        fa_ReplyAll,
        [Description(Text = '\uF1D0')]
        fa_Resistance,
        [Description(Text = '\uF079')]
        fa_Retweet,
        [Description(Text = '\uF157')]
        fa_Rmb,
        [Description(Text = '\uF018')]
        fa_Road,
        [Description(Text = '\uF135')]
        fa_Rocket,
        [Description(Text = '\uF0E2')]
        fa_RotateLeft,
        [Description(Text = '\uF01E')]
        fa_RotateRight,
        /// <summary>
        /// fa_Rouble, fa_Rub and fa_Ruble are three names for F158.
        /// </summary>
        [Description(Text = '\uF158')]
        fa_Rouble,
        [Description(Text = '\uF09E')]
        fa_Rss,
        [Description(Text = '\uF143')]
        fa_RssSquare,
        [Description(Text = '\uF158')]
        fa_Rub,
        [Description(Text = '\uF158')]
        fa_Ruble,
        [Description(Text = '\uF156')]
        fa_Rupee,
        [Description(Text = '\uF267')]
        fa_Safari,
        [Description(Text = '\uF0C7')]
        fa_Save,
        [Description(Text = '\uF0C4')]
        fa_Scissors,
        [Description(Text = '\uF28A')]
        fa_Scribd,
        [Description(Text = '\uF002')]
        fa_Search,
        [Description(Text = '\uF010')]
        fa_SearchMinus,
        [Description(Text = '\uF00E')]
        fa_SearchPlus,
        [Description(Text = '\uF213')]
        fa_Sellsy,
        [Description(Text = '\uF1D8')]
        fa_Send,
        [Description(Text = '\uF1D9')]
        fa_SendO,
        [Description(Text = '\uF233')]
        fa_Server,
        [Description(Text = '\uF064')]
        fa_Share,
        [Description(Text = '\uF1E0')]
        fa_ShareAlt,
        [Description(Text = '\uF1E1')]
        fa_ShareAltSquare,
        [Description(Text = '\uF14D')]
        fa_ShareSquare,
        [Description(Text = '\uF045')]
        fa_ShareSquareO,
        [Description(Text = '\uF20B')]
        fa_Shekel,
        [Description(Text = '\uF20B')]
        fa_Sheqel,
        [Description(Text = '\uF132')]
        fa_Shield,
        [Description(Text = '\uF21A')]
        fa_Ship,
        [Description(Text = '\uF214')]
        fa_Shirtsinbulk,
        [Description(Text = '\uF290')]
        fa_ShoppingBag,
        [Description(Text = '\uF291')]
        fa_ShoppingBasket,
        [Description(Text = '\uF07A')]
        fa_ShoppingCart,
        [Description(Text = '\uF090')]
        fa_SignIn,
        /// <summary>
        /// fa_SignLanguage and fa_Signing share F2A7.
        /// </summary>
        [Description(Text = '\uF2A7')]
        fa_SignLanguage,
        [Description(Text = '\uF08B')]
        fa_SignOut,
        [Description(Text = '\uF012')]
        fa_Signal,
        [Description(Text = '\uF2A7')]
        fa_Signing,
        [Description(Text = '\uF215')]
        fa_Simplybuilt,
        [Description(Text = '\uF0E8')]
        fa_Sitemap,
        [Description(Text = '\uF216')]
        fa_Skyatlas,
        [Description(Text = '\uF17E')]
        fa_Skype,
        [Description(Text = '\uF198')]
        fa_Slack,
        [Description(Text = '\uF1DE')]
        fa_Sliders,
        [Description(Text = '\uF1E7')]
        fa_Slideshare,
        [Description(Text = '\uF118')]
        fa_SmileO,
        [Description(Text = '\uF2AB')]
        fa_Snapchat,
        [Description(Text = '\uF2AC')]
        fa_SnapchatGhost,
        [Description(Text = '\uF2AD')]
        fa_SnapchatSquare,
        [Description(Text = '\uF1E3')]
        fa_SoccerBallO,
        /// <summary>
        /// fa_Sort and fa_Unsorted share F0DC. In the directional pairs, SortAsc and SortUp use
        /// F0DE and SortDesc and SortDown use F0DD, so ascending sits one code point above
        /// descending.
        /// </summary>
        [Description(Text = '\uF0DC')]
        fa_Sort,
        [Description(Text = '\uF15D')]
        fa_SortAlphaAsc,
        [Description(Text = '\uF15E')]
        fa_SortAlphaDesc,
        [Description(Text = '\uF160')]
        fa_SortAmountAsc,
        [Description(Text = '\uF161')]
        fa_SortAmountDesc,
        [Description(Text = '\uF0DE')]
        fa_SortAsc,
        [Description(Text = '\uF0DD')]
        fa_SortDesc,
        [Description(Text = '\uF0DD')]
        fa_SortDown,
        [Description(Text = '\uF162')]
        fa_SortNumericAsc,
        [Description(Text = '\uF163')]
        fa_SortNumericDesc,
        [Description(Text = '\uF0DE')]
        fa_SortUp,
        [Description(Text = '\uF1BE')]
        fa_Soundcloud,
        [Description(Text = '\uF197')]
        fa_SpaceShuttle,
        [Description(Text = '\uF110')]
        fa_Spinner,
        [Description(Text = '\uF1B1')]
        fa_Spoon,
        [Description(Text = '\uF1BC')]
        fa_Spotify,
        [Description(Text = '\uF0C8')]
        fa_Square,
        [Description(Text = '\uF096')]
        fa_SquareO,
        [Description(Text = '\uF18D')]
        fa_StackExchange,
        [Description(Text = '\uF16C')]
        fa_StackOverflow,
        [Description(Text = '\uF005')]
        fa_Star,
        [Description(Text = '\uF089')]
        fa_StarHalf,
        /// <summary>
        /// fa_StarHalfEmpty, fa_StarHalfFull and fa_StarHalfO all map to F123, while fa_StarHalf
        /// above them is a different F089.
        /// </summary>
        [Description(Text = '\uF123')]
        fa_StarHalfEmpty,
        [Description(Text = '\uF123')]
        fa_StarHalfFull,
        [Description(Text = '\uF123')]
        fa_StarHalfO,
        [Description(Text = '\uF006')]
        fa_StarO,
        [Description(Text = '\uF1B6')]
        fa_Steam,
        [Description(Text = '\uF1B7')]
        fa_SteamSquare,
        [Description(Text = '\uF048')]
        fa_StepBackward,
        [Description(Text = '\uF051')]
        fa_StepForward,
        [Description(Text = '\uF0F1')]
        fa_Stethoscope,
        [Description(Text = '\uF249')]
        fa_StickyNote,
        [Description(Text = '\uF24A')]
        fa_StickyNoteO,
        [Description(Text = '\uF04D')]
        fa_Stop,
        [Description(Text = '\uF28D')]
        fa_StopCircle,
        [Description(Text = '\uF28E')]
        fa_StopCircleO,
        [Description(Text = '\uF21D')]
        fa_StreetView,
        [Description(Text = '\uF0CC')]
        fa_Strikethrough,
        [Description(Text = '\uF1A4')]
        fa_Stumbleupon,
        [Description(Text = '\uF1A3')]
        fa_StumbleuponCircle,
        [Description(Text = '\uF12C')]
        fa_Subscript,
        [Description(Text = '\uF239')]
        fa_Subway,
        [Description(Text = '\uF0F2')]
        fa_Suitcase,
        [Description(Text = '\uF185')]
        fa_SunO,
        [Description(Text = '\uF12B')]
        fa_Superscript,
        [Description(Text = '\uF1CD')]
        fa_Support,
        [Description(Text = '\uF0CE')]
        fa_Table,
        [Description(Text = '\uF10A')]
        fa_Tablet,
        [Description(Text = '\uF0E4')]
        fa_Tachometer,
        [Description(Text = '\uF02B')]
        fa_Tag,
        [Description(Text = '\uF02C')]
        fa_Tags,
        [Description(Text = '\uF0AE')]
        fa_Tasks,
        [Description(Text = '\uF1BA')]
        fa_Taxi,
        /// <summary>
        /// fa_Television and fa_Tv share F26C. md_Tv is E333.
        /// </summary>
        [Description(Text = '\uF26C')]
        fa_Television,
        [Description(Text = '\uF1D5')]
        fa_TencentWeibo,
        [Description(Text = '\uF120')]
        fa_Terminal,
        [Description(Text = '\uF034')]
        fa_TextHeight,
        [Description(Text = '\uF035')]
        fa_TextWidth,
        [Description(Text = '\uF00A')]
        fa_Th,
        [Description(Text = '\uF009')]
        fa_ThLarge,
        [Description(Text = '\uF00B')]
        fa_ThList,
        [Description(Text = '\uF2B2')]
        fa_Themeisle,
        [Description(Text = '\uF08D')]
        fa_ThumbTack,
        [Description(Text = '\uF165')]
        fa_ThumbsDown,
        [Description(Text = '\uF088')]
        fa_ThumbsODown,
        [Description(Text = '\uF087')]
        fa_ThumbsOUp,
        [Description(Text = '\uF164')]
        fa_ThumbsUp,
        [Description(Text = '\uF145')]
        fa_Ticket,
        [Description(Text = '\uF00D')]
        fa_Times,
        [Description(Text = '\uF057')]
        fa_TimesCircle,
        [Description(Text = '\uF05C')]
        fa_TimesCircleO,
        [Description(Text = '\uF043')]
        fa_Tint,
        /// <summary>
        /// The Toggle direction members reuse the CaretSquareO characters. fa_ToggleOff and
        /// fa_ToggleOn between them have their own F204 and F205.
        /// </summary>
        [Description(Text = '\uF150')]
        fa_ToggleDown,
        [Description(Text = '\uF191')]
        fa_ToggleLeft,
        [Description(Text = '\uF204')]
        fa_ToggleOff,
        [Description(Text = '\uF205')]
        fa_ToggleOn,
        [Description(Text = '\uF152')]
        fa_ToggleRight,
        [Description(Text = '\uF151')]
        fa_ToggleUp,
        [Description(Text = '\uF25C')]
        fa_Trademark,
        [Description(Text = '\uF238')]
        fa_Train,
        [Description(Text = '\uF224')]
        fa_Transgender,
        [Description(Text = '\uF225')]
        fa_TransgenderAlt,
        [Description(Text = '\uF1F8')]
        fa_Trash,
        [Description(Text = '\uF014')]
        fa_TrashO,
        [Description(Text = '\uF1BB')]
        fa_Tree,
        [Description(Text = '\uF181')]
        fa_Trello,
        [Description(Text = '\uF262')]
        fa_Tripadvisor,
        [Description(Text = '\uF091')]
        fa_Trophy,
        [Description(Text = '\uF0D1')]
        fa_Truck,
        /// <summary>
        /// fa_Try and fa_TurkishLira share F195.
        /// </summary>
        [Description(Text = '\uF195')]
        fa_Try,
        [Description(Text = '\uF1E4')]
        fa_Tty,
        [Description(Text = '\uF173')]
        fa_Tumblr,
        [Description(Text = '\uF174')]
        fa_TumblrSquare,
        [Description(Text = '\uF195')]
        fa_TurkishLira,
        [Description(Text = '\uF26C')]
        fa_Tv,
        [Description(Text = '\uF1E8')]
        fa_Twitch,
        [Description(Text = '\uF099')]
        fa_Twitter,
        [Description(Text = '\uF081')]
        fa_TwitterSquare,
        [Description(Text = '\uF0E9')]
        fa_Umbrella,
        [Description(Text = '\uF0CD')]
        fa_Underline,
        [Description(Text = '\uF0E2')]
        fa_Undo,
        [Description(Text = '\uF29A')]
        fa_UniversalAccess,
        [Description(Text = '\uF19C')]
        fa_University,
        [Description(Text = '\uF127')]
        fa_Unlink,
        [Description(Text = '\uF09C')]
        fa_Unlock,
        [Description(Text = '\uF13E')]
        fa_UnlockAlt,
        [Description(Text = '\uF0DC')]
        fa_Unsorted,
        [Description(Text = '\uF093')]
        fa_Upload,
        [Description(Text = '\uF287')]
        fa_Usb,
        [Description(Text = '\uF155')]
        fa_Usd,
        [Description(Text = '\uF007')]
        fa_User,
        [Description(Text = '\uF0F0')]
        fa_UserMd,
        [Description(Text = '\uF234')]
        fa_UserPlus,
        [Description(Text = '\uF21B')]
        fa_UserSecret,
        [Description(Text = '\uF235')]
        fa_UserTimes,
        [Description(Text = '\uF0C0')]
        fa_Users,
        [Description(Text = '\uF221')]
        fa_Venus,
        [Description(Text = '\uF226')]
        fa_VenusDouble,
        [Description(Text = '\uF228')]
        fa_VenusMars,
        [Description(Text = '\uF237')]
        fa_Viacoin,
        [Description(Text = '\uF2A9')]
        fa_Viadeo,
        [Description(Text = '\uF2AA')]
        fa_ViadeoSquare,
        [Description(Text = '\uF03D')]
        fa_VideoCamera,
        [Description(Text = '\uF27D')]
        fa_Vimeo,
        [Description(Text = '\uF194')]
        fa_VimeoSquare,
        [Description(Text = '\uF1CA')]
        fa_Vine,
        [Description(Text = '\uF189')]
        fa_Vk,
        [Description(Text = '\uF2A0')]
        fa_VolumeControlPhone,
        [Description(Text = '\uF027')]
        fa_VolumeDown,
        [Description(Text = '\uF026')]
        fa_VolumeOff,
        [Description(Text = '\uF028')]
        fa_VolumeUp,
        [Description(Text = '\uF071')]
        fa_Warning,
        [Description(Text = '\uF1D7')]
        fa_Wechat,
        [Description(Text = '\uF18A')]
        fa_Weibo,
        [Description(Text = '\uF1D7')]
        fa_Weixin,
        [Description(Text = '\uF232')]
        fa_Whatsapp,
        [Description(Text = '\uF193')]
        fa_Wheelchair,
        [Description(Text = '\uF29B')]
        fa_WheelchairAlt,
        [Description(Text = '\uF1EB')]
        fa_Wifi,
        [Description(Text = '\uF266')]
        fa_WikipediaW,
        [Description(Text = '\uF17A')]
        fa_Windows,
        [Description(Text = '\uF159')]
        fa_Won,
        [Description(Text = '\uF19A')]
        fa_Wordpress,
        [Description(Text = '\uF297')]
        fa_Wpbeginner,
        [Description(Text = '\uF298')]
        fa_Wpforms,
        [Description(Text = '\uF0AD')]
        fa_Wrench,
        [Description(Text = '\uF168')]
        fa_Xing,
        [Description(Text = '\uF169')]
        fa_XingSquare,
        [Description(Text = '\uF23B')]
        fa_YCombinator,
        [Description(Text = '\uF1D4')]
        fa_YCombinatorSquare,
        [Description(Text = '\uF19E')]
        fa_Yahoo,
        [Description(Text = '\uF23B')]
        fa_Yc,
        [Description(Text = '\uF1D4')]
        fa_YcSquare,
        [Description(Text = '\uF1E9')]
        fa_Yelp,
        [Description(Text = '\uF157')]
        fa_Yen,
        [Description(Text = '\uF2B1')]
        fa_Yoast,
        [Description(Text = '\uF167')]
        fa_Youtube,
        [Description(Text = '\uF16A')]
        fa_YoutubePlay,
        /// <summary>
        /// This closes the fa_ run with its 730th member, value 729. The first md_ member that
        /// follows therefore has value 730.
        /// </summary>
        [Description(Text = '\uF166')]
        fa_YoutubeSquare,

        /// <summary>
        /// md_ members use code points in the E000 to EB4C range. That range overlaps the talrarel_
        /// ranges below. For example, md_Adb and talrarel_100 are both E60E, and md_Event_Seat and
        /// talrarel_Bath are both E903. The character alone does not identify which set it belongs
        /// to, so only the name prefix separates them, and each set has to be drawn with its own
        /// font.
        /// </summary>
        [Description(Text = '\uE84D')]
        md_3D_Rotation,
        /// <summary>
        /// md_ names keep underscores between words and are used as they stand. This member, value
        /// 731, is EB3B, near the top of the md_ range, right after md_3D_Rotation at E84D. Like
        /// fa_, the md_ run is laid out by name rather than by code point.
        /// </summary>
        [Description(Text = '\uEB3B')]
        md_Ac_Unit,
        [Description(Text = '\uE190')]
        md_Access_Alarm,
        [Description(Text = '\uE191')]
        md_Access_Alarms,
        [Description(Text = '\uE192')]
        md_Access_Time,
        [Description(Text = '\uE84E')]
        md_Accessibility,
        [Description(Text = '\uE914')]
        md_Accessible,
        [Description(Text = '\uE84F')]
        md_Account_Balance,
        [Description(Text = '\uE850')]
        md_Account_Balance_Wallet,
        [Description(Text = '\uE851')]
        md_Account_Box,
        [Description(Text = '\uE853')]
        md_Account_Circle,
        /// <summary>
        /// E60E here is also the character of talrarel_100.
        /// </summary>
        [Description(Text = '\uE60E')]
        md_Adb,
        /// <summary>
        /// md_Add is E145, value 742. Its neighbours jump across the range, E439, E193, E003, so a
        /// new md_ member placed by name gives no hint of its character; the attribute has to be
        /// written out.
        /// </summary>
        [Description(Text = '\uE145')]
        md_Add,
        [Description(Text = '\uE439')]
        md_Add_A_Photo,
        [Description(Text = '\uE193')]
        md_Add_Alarm,
        [Description(Text = '\uE003')]
        md_Add_Alert,
        [Description(Text = '\uE146')]
        md_Add_Box,
        [Description(Text = '\uE147')]
        md_Add_Circle,
        [Description(Text = '\uE148')]
        md_Add_Circle_Outline,
        [Description(Text = '\uE567')]
        md_Add_Location,
        [Description(Text = '\uE854')]
        md_Add_Shopping_Cart,
        [Description(Text = '\uE39D')]
        md_Add_To_Photos,
        [Description(Text = '\uE05C')]
        md_Add_To_Queue,
        [Description(Text = '\uE39E')]
        md_Adjust,
        /// <summary>
        /// The eight Airline_Seat members take E630 to E637 in one run. Every one of those code
        /// points is also used by a talrarel_ member, from talrarel_Leases at E630 to
        /// talrarel_Filter_Search at E637.
        /// </summary>
        [Description(Text = '\uE630')]
        md_Airline_Seat_Flat,
        [Description(Text = '\uE631')]
        md_Airline_Seat_Flat_Angled,
        [Description(Text = '\uE632')]
        md_Airline_Seat_Individual_Suite,
        [Description(Text = '\uE633')]
        md_Airline_Seat_Legroom_Extra,
        [Description(Text = '\uE634')]
        md_Airline_Seat_Legroom_Normal,
        [Description(Text = '\uE635')]
        md_Airline_Seat_Legroom_Reduced,
        [Description(Text = '\uE636')]
        md_Airline_Seat_Recline_Extra,
        [Description(Text = '\uE637')]
        md_Airline_Seat_Recline_Normal,
        /// <summary>
        /// md_Airplanemode_Active is E195 and the Inactive member after it is E194, so this pair is
        /// declared in the opposite order to its code points.
        /// </summary>
        [Description(Text = '\uE195')]
        md_Airplanemode_Active,
        [Description(Text = '\uE194')]
        md_Airplanemode_Inactive,
        [Description(Text = '\uE055')]
        md_Airplay,
        [Description(Text = '\uEB3C')]
        md_Airport_Shuttle,
        [Description(Text = '\uE855')]
        md_Alarm,
        [Description(Text = '\uE856')]
        md_Alarm_Add,
        [Description(Text = '\uE857')]
        md_Alarm_Off,
        [Description(Text = '\uE858')]
        md_Alarm_On,
        [Description(Text = '\uE019')]
        md_Album,
        [Description(Text = '\uEB3D')]
        md_All_Inclusive,
        [Description(Text = '\uE90B')]
        md_All_Out,
        [Description(Text = '\uE859')]
        md_Android,
        [Description(Text = '\uE85A')]
        md_Announcement,
        [Description(Text = '\uE5C3')]
        md_Apps,
        [Description(Text = '\uE149')]
        md_Archive,
        [Description(Text = '\uE5C4')]
        md_Arrow_Back,
        [Description(Text = '\uE5DB')]
        md_Arrow_Downward,
        [Description(Text = '\uE5C5')]
        md_Arrow_Drop_Down,
        [Description(Text = '\uE5C6')]
        md_Arrow_Drop_Down_Circle,
        [Description(Text = '\uE5C7')]
        md_Arrow_Drop_Up,
        [Description(Text = '\uE5C8')]
        md_Arrow_Forward,
        [Description(Text = '\uE5D8')]
        md_Arrow_Upward,
        [Description(Text = '\uE060')]
        md_Art_Track,
        [Description(Text = '\uE85B')]
        md_Aspect_Ratio,
        [Description(Text = '\uE85C')]
        md_Assessment,
        [Description(Text = '\uE85D')]
        md_Assignment,
        [Description(Text = '\uE85E')]
        md_Assignment_Ind,
        [Description(Text = '\uE85F')]
        md_Assignment_Late,
        [Description(Text = '\uE860')]
        md_Assignment_Return,
        [Description(Text = '\uE861')]
        md_Assignment_Returned,
        [Description(Text = '\uE862')]
        md_Assignment_Turned_In,
        [Description(Text = '\uE39F')]
        md_Assistant,
        [Description(Text = '\uE3A0')]
        md_Assistant_Photo,
        [Description(Text = '\uE226')]
        md_Attach_File,
        [Description(Text = '\uE227')]
        md_Attach_Money,
        [Description(Text = '\uE2BC')]
        md_Attachment,
        [Description(Text = '\uE3A1')]
        md_Audiotrack,
        [Description(Text = '\uE863')]
        md_Autorenew,
        [Description(Text = '\uE01B')]
        md_Av_Timer,
        [Description(Text = '\uE14A')]
        md_Backspace,
        [Description(Text = '\uE864')]
        md_Backup,
        /// <summary>
        /// The md_ battery members sit at E19C and E1A3 to E1A6, well away from the fa_ battery
        /// characters F240 to F244, so the two sets' battery icons never share a char.
        /// </summary>
        [Description(Text = '\uE19C')]
        md_Battery_Alert,
        [Description(Text = '\uE1A3')]
        md_Battery_Charging_Full,
        [Description(Text = '\uE1A4')]
        md_Battery_Full,
        [Description(Text = '\uE1A5')]
        md_Battery_Std,
        [Description(Text = '\uE1A6')]
        md_Battery_Unknown,
        [Description(Text = '\uEB3E')]
        md_Beach_Access,
        [Description(Text = '\uE52D')]
        md_Beenhere,
        [Description(Text = '\uE14B')]
        md_Block,
        [Description(Text = '\uE1A7')]
        md_Bluetooth,
        /// <summary>
        /// md_Bluetooth_Audio is E60F, also the character of talrarel_50. md_Bluetooth and its
        /// connected, disabled and searching variants are E1A7 to E1AA and collide with nothing.
        /// </summary>
        [Description(Text = '\uE60F')]
        md_Bluetooth_Audio,
        [Description(Text = '\uE1A8')]
        md_Bluetooth_Connected,
        [Description(Text = '\uE1A9')]
        md_Bluetooth_Disabled,
        [Description(Text = '\uE1AA')]
        md_Bluetooth_Searching,
        [Description(Text = '\uE3A2')]
        md_Blur_Circular,
        [Description(Text = '\uE3A3')]
        md_Blur_Linear,
        [Description(Text = '\uE3A4')]
        md_Blur_Off,
        [Description(Text = '\uE3A5')]
        md_Blur_On,
        [Description(Text = '\uE865')]
        md_Book,
        [Description(Text = '\uE866')]
        md_Bookmark,
        [Description(Text = '\uE867')]
        md_Bookmark_Border,
        /// <summary>
        /// The twelve Border members run E228 to E233 in name order with no gaps, a stretch where
        /// name order and code-point order agree.
        /// </summary>
        [Description(Text = '\uE228')]
        md_Border_All,
        [Description(Text = '\uE229')]
        md_Border_Bottom,
        [Description(Text = '\uE22A')]
        md_Border_Clear,
        [Description(Text = '\uE22B')]
        md_Border_Color,
        [Description(Text = '\uE22C')]
        md_Border_Horizontal,
        [Description(Text = '\uE22D')]
        md_Border_Inner,
        [Description(Text = '\uE22E')]
        md_Border_Left,
        [Description(Text = '\uE22F')]
        md_Border_Outer,
        [Description(Text = '\uE230')]
        md_Border_Right,
        [Description(Text = '\uE231')]
        md_Border_Style,
        [Description(Text = '\uE232')]
        md_Border_Top,
        [Description(Text = '\uE233')]
        md_Border_Vertical,
        [Description(Text = '\uE06B')]
        md_Branding_Watermark,
        /// <summary>
        /// md_Brightness_1 to md_Brightness_7 are E3A6 to E3AC, one per digit. The Auto, High, Low
        /// and Medium members use a separate E1AB to E1AE run.
        /// </summary>
        [Description(Text = '\uE3A6')]
        md_Brightness_1,
        [Description(Text = '\uE3A7')]
        md_Brightness_2,
        [Description(Text = '\uE3A8')]
        md_Brightness_3,
        [Description(Text = '\uE3A9')]
        md_Brightness_4,
        [Description(Text = '\uE3AA')]
        md_Brightness_5,
        [Description(Text = '\uE3AB')]
        md_Brightness_6,
        [Description(Text = '\uE3AC')]
        md_Brightness_7,
        [Description(Text = '\uE1AB')]
        md_Brightness_Auto,
        [Description(Text = '\uE1AC')]
        md_Brightness_High,
        [Description(Text = '\uE1AD')]
        md_Brightness_Low,
        [Description(Text = '\uE1AE')]
        md_Brightness_Medium,
        [Description(Text = '\uE3AD')]
        md_Broken_Image,
        [Description(Text = '\uE3AE')]
        md_Brush,
        [Description(Text = '\uE6DD')]
        md_Bubble_Chart,
        [Description(Text = '\uE868')]
        md_Bug_Report,
        [Description(Text = '\uE869')]
        md_Build,
        [Description(Text = '\uE43C')]
        md_Burst_Mode,
        [Description(Text = '\uE0AF')]
        md_Business,
        [Description(Text = '\uEB3F')]
        md_Business_Center,
        [Description(Text = '\uE86A')]
        md_Cached,
        [Description(Text = '\uE7E9')]
        md_Cake,
        [Description(Text = '\uE0B0')]
        md_Call,
        [Description(Text = '\uE0B1')]
        md_Call_End,
        [Description(Text = '\uE0B2')]
        md_Call_Made,
        [Description(Text = '\uE0B3')]
        md_Call_Merge,
        [Description(Text = '\uE0B4')]
        md_Call_Missed,
        [Description(Text = '\uE0E4')]
        md_Call_Missed_Outgoing,
        [Description(Text = '\uE0B5')]
        md_Call_Received,
        [Description(Text = '\uE0B6')]
        md_Call_Split,
        [Description(Text = '\uE06C')]
        md_Call_To_Action,
        [Description(Text = '\uE3AF')]
        md_Camera,
        [Description(Text = '\uE3B0')]
        md_Camera_Alt,
        [Description(Text = '\uE8FC')]
        md_Camera_Enhance,
        [Description(Text = '\uE3B1')]
        md_Camera_Front,
        [Description(Text = '\uE3B2')]
        md_Camera_Rear,
        [Description(Text = '\uE3B3')]
        md_Camera_Roll,
        [Description(Text = '\uE5C9')]
        md_Cancel,
        [Description(Text = '\uE8F6')]
        md_Card_Giftcard,
        [Description(Text = '\uE8F7')]
        md_Card_Membership,
        [Description(Text = '\uE8F8')]
        md_Card_Travel,
        [Description(Text = '\uEB40')]
        md_Casino,
        [Description(Text = '\uE307')]
        md_Cast,
        [Description(Text = '\uE308')]
        md_Cast_Connected,
        [Description(Text = '\uE3B4')]
        md_Center_Focus_Strong,
        [Description(Text = '\uE3B5')]
        md_Center_Focus_Weak,
        [Description(Text = '\uE86B')]
        md_Change_History,
        [Description(Text = '\uE0B7')]
        md_Chat,
        [Description(Text = '\uE0CA')]
        md_Chat_Bubble,
        [Description(Text = '\uE0CB')]
        md_Chat_Bubble_Outline,
        [Description(Text = '\uE5CA')]
        md_Check,
        [Description(Text = '\uE834')]
        md_Check_Box,
        [Description(Text = '\uE835')]
        md_Check_Box_Outline_Blank,
        [Description(Text = '\uE86C')]
        md_Check_Circle,
        [Description(Text = '\uE5CB')]
        md_Chevron_Left,
        [Description(Text = '\uE5CC')]
        md_Chevron_Right,
        [Description(Text = '\uEB41')]
        md_Child_Care,
        [Description(Text = '\uEB42')]
        md_Child_Friendly,
        [Description(Text = '\uE86D')]
        md_Chrome_Reader_Mode,
        [Description(Text = '\uE86E')]
        md_Class,
        [Description(Text = '\uE14C')]
        md_Clear,
        [Description(Text = '\uE0B8')]
        md_Clear_All,
        [Description(Text = '\uE5CD')]
        md_Close,
        [Description(Text = '\uE01C')]
        md_Closed_Caption,
        [Description(Text = '\uE2BD')]
        md_Cloud,
        [Description(Text = '\uE2BE')]
        md_Cloud_Circle,
        [Description(Text = '\uE2BF')]
        md_Cloud_Done,
        [Description(Text = '\uE2C0')]
        md_Cloud_Download,
        [Description(Text = '\uE2C1')]
        md_Cloud_Off,
        [Description(Text = '\uE2C2')]
        md_Cloud_Queue,
        [Description(Text = '\uE2C3')]
        md_Cloud_Upload,
        [Description(Text = '\uE86F')]
        md_Code,
        [Description(Text = '\uE3B6')]
        md_Collections,
        [Description(Text = '\uE431')]
        md_Collections_Bookmark,
        [Description(Text = '\uE3B7')]
        md_Color_Lens,
        [Description(Text = '\uE3B8')]
        md_Colorize,
        [Description(Text = '\uE0B9')]
        md_Comment,
        [Description(Text = '\uE3B9')]
        md_Compare,
        [Description(Text = '\uE915')]
        md_Compare_Arrows,
        [Description(Text = '\uE30A')]
        md_Computer,
        /// <summary>
        /// md_Confirmation_Number is E638, shared with talrarel_Filter_Search_Alt.
        /// </summary>
        [Description(Text = '\uE638')]
        md_Confirmation_Number,
        [Description(Text = '\uE0D0')]
        md_Contact_Mail,
        [Description(Text = '\uE0CF')]
        md_Contact_Phone,
        [Description(Text = '\uE0BA')]
        md_Contacts,
        [Description(Text = '\uE14D')]
        md_Content_Copy,
        [Description(Text = '\uE14E')]
        md_Content_Cut,
        [Description(Text = '\uE14F')]
        md_Content_Paste,
        [Description(Text = '\uE3BA')]
        md_Control_Point,
        [Description(Text = '\uE3BB')]
        md_Control_Point_Duplicate,
        /// <summary>
        /// md_Copyright is E90C, the same code point as talrarel_Charges. fa_Copyright is F1F9 and
        /// collides with nothing.
        /// </summary>
        [Description(Text = '\uE90C')]
        md_Copyright,
        [Description(Text = '\uE150')]
        md_Create,
        [Description(Text = '\uE2CC')]
        md_Create_New_Folder,
        [Description(Text = '\uE870')]
        md_Credit_Card,
        /// <summary>
        /// md_Crop is E3BE, although md_Crop_16_9 and md_Crop_3_2 after it are E3BC and E3BD.
        /// md_Crop_5_4 resumes at E3BF.
        /// </summary>
        [Description(Text = '\uE3BE')]
        md_Crop,
        [Description(Text = '\uE3BC')]
        md_Crop_16_9,
        [Description(Text = '\uE3BD')]
        md_Crop_3_2,
        [Description(Text = '\uE3BF')]
        md_Crop_5_4,
        [Description(Text = '\uE3C0')]
        md_Crop_7_5,
        [Description(Text = '\uE3C1')]
        md_Crop_Din,
        [Description(Text = '\uE3C2')]
        md_Crop_Free,
        [Description(Text = '\uE3C3')]
        md_Crop_Landscape,
        [Description(Text = '\uE3C4')]
        md_Crop_Original,
        [Description(Text = '\uE3C5')]
        md_Crop_Portrait,
        [Description(Text = '\uE437')]
        md_Crop_Rotate,
        [Description(Text = '\uE3C6')]
        md_Crop_Square,
        [Description(Text = '\uE871')]
        md_Dashboard,
        [Description(Text = '\uE1AF')]
        md_Data_Usage,
        /// <summary>
        /// md_Date_Range is E916, also talrarel_Guest_Card.
        /// </summary>
        [Description(Text = '\uE916')]
        md_Date_Range,
        [Description(Text = '\uE3C7')]
        md_Dehaze,
        [Description(Text = '\uE872')]
        md_Delete,
        /// <summary>
        /// md_Delete_Forever is E92B, the highest md_ value in the E9xx span and the same code
        /// point as talrarel_Assistant2.
        /// </summary>
        [Description(Text = '\uE92B')]
        md_Delete_Forever,
        [Description(Text = '\uE16C')]
        md_Delete_Sweep,
        [Description(Text = '\uE873')]
        md_Description,
        [Description(Text = '\uE30B')]
        md_Desktop_Mac,
        [Description(Text = '\uE30C')]
        md_Desktop_Windows,
        [Description(Text = '\uE3C8')]
        md_Details,
        [Description(Text = '\uE30D')]
        md_Developer_Board,
        [Description(Text = '\uE1B0')]
        md_Developer_Mode,
        [Description(Text = '\uE335')]
        md_Device_Hub,
        [Description(Text = '\uE1B1')]
        md_Devices,
        [Description(Text = '\uE337')]
        md_Devices_Other,
        [Description(Text = '\uE0BB')]
        md_Dialer_Sip,
        [Description(Text = '\uE0BC')]
        md_Dialpad,
        [Description(Text = '\uE52E')]
        md_Directions,
        [Description(Text = '\uE52F')]
        md_Directions_Bike,
        [Description(Text = '\uE532')]
        md_Directions_Boat,
        [Description(Text = '\uE530')]
        md_Directions_Bus,
        [Description(Text = '\uE531')]
        md_Directions_Car,
        [Description(Text = '\uE534')]
        md_Directions_Railway,
        [Description(Text = '\uE566')]
        md_Directions_Run,
        [Description(Text = '\uE533')]
        md_Directions_Subway,
        [Description(Text = '\uE535')]
        md_Directions_Transit,
        [Description(Text = '\uE536')]
        md_Directions_Walk,
        /// <summary>
        /// md_Disc_Full (E610) and the Do_Not_Disturb members below it (E612, E611, E643, E644) all
        /// share their characters with talrarel_ members: talrarel_33, talrarel_100_50,
        /// talrarel_50_100, talrarel_Contacts_Alt_2 and talrarel_Clauses.
        /// </summary>
        [Description(Text = '\uE610')]
        md_Disc_Full,
        [Description(Text = '\uE875')]
        md_Dns,
        [Description(Text = '\uE612')]
        md_Do_Not_Disturb,
        [Description(Text = '\uE611')]
        md_Do_Not_Disturb_Alt,
        [Description(Text = '\uE643')]
        md_Do_Not_Disturb_Off,
        [Description(Text = '\uE644')]
        md_Do_Not_Disturb_On,
        [Description(Text = '\uE30E')]
        md_Dock,
        [Description(Text = '\uE7EE')]
        md_Domain,
        [Description(Text = '\uE876')]
        md_Done,
        [Description(Text = '\uE877')]
        md_Done_All,
        [Description(Text = '\uE917')]
        md_Donut_Large,
        [Description(Text = '\uE918')]
        md_Donut_Small,
        [Description(Text = '\uE151')]
        md_Drafts,
        [Description(Text = '\uE25D')]
        md_Drag_Handle,
        /// <summary>
        /// md_Drive_Eta is E613, as is talrarel_33_100.
        /// </summary>
        [Description(Text = '\uE613')]
        md_Drive_Eta,
        [Description(Text = '\uE1B2')]
        md_Dvr,
        [Description(Text = '\uE3C9')]
        md_Edit,
        [Description(Text = '\uE568')]
        md_Edit_Location,
        [Description(Text = '\uE8FB')]
        md_Eject,
        [Description(Text = '\uE0BE')]
        md_Email,
        /// <summary>
        /// md_Enhanced_Encryption is E63F, which talrarel_Costs also uses. md_No_Encryption further
        /// on is E641, shared with talrarel_Contacts.
        /// </summary>
        [Description(Text = '\uE63F')]
        md_Enhanced_Encryption,
        [Description(Text = '\uE01D')]
        md_Equalizer,
        /// <summary>
        /// md_Error holds E000, the first code point of the Private Use Area and the lowest
        /// character anywhere in the enum, but its value is 990. md_Error_Outline and md_Warning
        /// take E001 and E002. A character of E000 alone does not show whether a member was ever
        /// assigned.
        /// </summary>
        [Description(Text = '\uE000')]
        md_Error,
        [Description(Text = '\uE001')]
        md_Error_Outline,
        /// <summary>
        /// md_Euro_Symbol is E926, shared with talrarel_User_Logged_Out.
        /// </summary>
        [Description(Text = '\uE926')]
        md_Euro_Symbol,
        [Description(Text = '\uE56D')]
        md_Ev_Station,
        [Description(Text = '\uE878')]
        md_Event,
        /// <summary>
        /// md_Event_Available, md_Event_Busy and md_Event_Note take E614 to E616, the characters of
        /// talrarel_100_33, talrarel_100_50_100_70 and talrarel_100_70_100_50. md_Event_Seat below
        /// is E903, the same as talrarel_Custom_Tokens_Upload.
        /// </summary>
        [Description(Text = '\uE614')]
        md_Event_Available,
        [Description(Text = '\uE615')]
        md_Event_Busy,
        [Description(Text = '\uE616')]
        md_Event_Note,
        [Description(Text = '\uE903')]
        md_Event_Seat,
        [Description(Text = '\uE879')]
        md_Exit_To_App,
        [Description(Text = '\uE5CE')]
        md_Expand_Less,
        [Description(Text = '\uE5CF')]
        md_Expand_More,
        [Description(Text = '\uE01E')]
        md_Explicit,
        [Description(Text = '\uE87A')]
        md_Explore,
        [Description(Text = '\uE3CA')]
        md_Exposure,
        [Description(Text = '\uE3CB')]
        md_Exposure_Neg_1,
        [Description(Text = '\uE3CC')]
        md_Exposure_Neg_2,
        [Description(Text = '\uE3CD')]
        md_Exposure_Plus_1,
        [Description(Text = '\uE3CE')]
        md_Exposure_Plus_2,
        [Description(Text = '\uE3CF')]
        md_Exposure_Zero,
        [Description(Text = '\uE87B')]
        md_Extension,
        [Description(Text = '\uE87C')]
        md_Face,
        [Description(Text = '\uE01F')]
        md_Fast_Forward,
        [Description(Text = '\uE020')]
        md_Fast_Rewind,
        [Description(Text = '\uE87D')]
        md_Favorite,
        [Description(Text = '\uE87E')]
        md_Favorite_Border,
        [Description(Text = '\uE06D')]
        md_Featured_Play_List,
        [Description(Text = '\uE06E')]
        md_Featured_Video,
        [Description(Text = '\uE87F')]
        md_Feedback,
        [Description(Text = '\uE05D')]
        md_Fiber_Dvr,
        [Description(Text = '\uE061')]
        md_Fiber_Manual_Record,
        [Description(Text = '\uE05E')]
        md_Fiber_New,
        [Description(Text = '\uE06A')]
        md_Fiber_Pin,
        [Description(Text = '\uE062')]
        md_Fiber_Smart_Record,
        [Description(Text = '\uE2C4')]
        md_File_Download,
        [Description(Text = '\uE2C6')]
        md_File_Upload,
        /// <summary>
        /// md_Filter is E3D3, though md_Filter_1 to md_Filter_3 after it are E3D0 to E3D2.
        /// md_Filter_4 continues at E3D4.
        /// </summary>
        [Description(Text = '\uE3D3')]
        md_Filter,
        [Description(Text = '\uE3D0')]
        md_Filter_1,
        [Description(Text = '\uE3D1')]
        md_Filter_2,
        [Description(Text = '\uE3D2')]
        md_Filter_3,
        [Description(Text = '\uE3D4')]
        md_Filter_4,
        [Description(Text = '\uE3D5')]
        md_Filter_5,
        [Description(Text = '\uE3D6')]
        md_Filter_6,
        [Description(Text = '\uE3D7')]
        md_Filter_7,
        [Description(Text = '\uE3D8')]
        md_Filter_8,
        [Description(Text = '\uE3D9')]
        md_Filter_9,
        [Description(Text = '\uE3DA')]
        md_Filter_9_Plus,
        [Description(Text = '\uE3DB')]
        md_Filter_B_And_W,
        [Description(Text = '\uE3DC')]
        md_Filter_Center_Focus,
        [Description(Text = '\uE3DD')]
        md_Filter_Drama,
        [Description(Text = '\uE3DE')]
        md_Filter_Frames,
        [Description(Text = '\uE3DF')]
        md_Filter_Hdr,
        [Description(Text = '\uE152')]
        md_Filter_List,
        [Description(Text = '\uE3E0')]
        md_Filter_None,
        [Description(Text = '\uE3E2')]
        md_Filter_Tilt_Shift,
        [Description(Text = '\uE3E3')]
        md_Filter_Vintage,
        [Description(Text = '\uE880')]
        md_Find_In_Page,
        [Description(Text = '\uE881')]
        md_Find_Replace,
        /// <summary>
        /// md_Fingerprint is E90D, also talrarel_Email.
        /// </summary>
        [Description(Text = '\uE90D')]
        md_Fingerprint,
        [Description(Text = '\uE5DC')]
        md_First_Page,
        [Description(Text = '\uEB43')]
        md_Fitness_Center,
        [Description(Text = '\uE153')]
        md_Flag,
        [Description(Text = '\uE3E4')]
        md_Flare,
        [Description(Text = '\uE3E5')]
        md_Flash_Auto,
        [Description(Text = '\uE3E6')]
        md_Flash_Off,
        [Description(Text = '\uE3E7')]
        md_Flash_On,
        [Description(Text = '\uE539')]
        md_Flight,
        /// <summary>
        /// md_Flight_Land (E904) and md_Flight_Takeoff (E905) share their characters with
        /// talrarel_Custom_Tokens and talrarel_Bed. md_Flight above them is E539 and shares with no
        /// member.
        /// </summary>
        [Description(Text = '\uE904')]
        md_Flight_Land,
        [Description(Text = '\uE905')]
        md_Flight_Takeoff,
        [Description(Text = '\uE3E8')]
        md_Flip,
        [Description(Text = '\uE882')]
        md_Flip_To_Back,
        [Description(Text = '\uE883')]
        md_Flip_To_Front,
        [Description(Text = '\uE2C7')]
        md_Folder,
        [Description(Text = '\uE2C8')]
        md_Folder_Open,
        [Description(Text = '\uE2C9')]
        md_Folder_Shared,
        /// <summary>
        /// md_Folder_Special is E617, the same code point as talrarel_Caldanex.
        /// </summary>
        [Description(Text = '\uE617')]
        md_Folder_Special,
        [Description(Text = '\uE167')]
        md_Font_Download,
        /// <summary>
        /// The Format_ members run E234 to E249 in name order. The exception is md_Format_Shapes,
        /// which sits at E25E between Quote (E244) and Size (E245).
        /// </summary>
        [Description(Text = '\uE234')]
        md_Format_Align_Center,
        [Description(Text = '\uE235')]
        md_Format_Align_Justify,
        [Description(Text = '\uE236')]
        md_Format_Align_Left,
        [Description(Text = '\uE237')]
        md_Format_Align_Right,
        [Description(Text = '\uE238')]
        md_Format_Bold,
        [Description(Text = '\uE239')]
        md_Format_Clear,
        [Description(Text = '\uE23A')]
        md_Format_Color_Fill,
        [Description(Text = '\uE23B')]
        md_Format_Color_Reset,
        [Description(Text = '\uE23C')]
        md_Format_Color_Text,
        [Description(Text = '\uE23D')]
        md_Format_Indent_Decrease,
        [Description(Text = '\uE23E')]
        md_Format_Indent_Increase,
        [Description(Text = '\uE23F')]
        md_Format_Italic,
        [Description(Text = '\uE240')]
        md_Format_Line_Spacing,
        [Description(Text = '\uE241')]
        md_Format_List_Bulleted,
        [Description(Text = '\uE242')]
        md_Format_List_Numbered,
        [Description(Text = '\uE243')]
        md_Format_Paint,
        [Description(Text = '\uE244')]
        md_Format_Quote,
        [Description(Text = '\uE25E')]
        md_Format_Shapes,
        [Description(Text = '\uE245')]
        md_Format_Size,
        [Description(Text = '\uE246')]
        md_Format_Strikethrough,
        [Description(Text = '\uE247')]
        md_Format_Textdirection_L_To_R,
        [Description(Text = '\uE248')]
        md_Format_Textdirection_R_To_L,
        [Description(Text = '\uE249')]
        md_Format_Underlined,
        [Description(Text = '\uE0BF')]
        md_Forum,
        [Description(Text = '\uE154')]
        md_Forward,
        /// <summary>
        /// md_Forward_10, md_Forward_30 and md_Forward_5 are declared in that text order with E056,
        /// E057 and E058, so the number in the name is not the order key. md_Replay_10,
        /// md_Replay_30 and md_Replay_5 do the same with E059 to E05B.
        /// </summary>
        [Description(Text = '\uE056')]
        md_Forward_10,
        [Description(Text = '\uE057')]
        md_Forward_30,
        [Description(Text = '\uE058')]
        md_Forward_5,
        [Description(Text = '\uEB44')]
        md_Free_Breakfast,
        [Description(Text = '\uE5D0')]
        md_Fullscreen,
        [Description(Text = '\uE5D1')]
        md_Fullscreen_Exit,
        [Description(Text = '\uE24A')]
        md_Functions,
        /// <summary>
        /// md_G_Translate is E927, shared with talrarel_Assistant1.
        /// </summary>
        [Description(Text = '\uE927')]
        md_G_Translate,
        [Description(Text = '\uE30F')]
        md_Gamepad,
        [Description(Text = '\uE021')]
        md_Games,
        /// <summary>
        /// md_Gavel is E90E, shared with talrarel_Explore_Property.
        /// </summary>
        [Description(Text = '\uE90E')]
        md_Gavel,
        [Description(Text = '\uE155')]
        md_Gesture,
        [Description(Text = '\uE884')]
        md_Get_App,
        /// <summary>
        /// md_Gif is E908, shared with talrarel_Stacking_Plan.
        /// </summary>
        [Description(Text = '\uE908')]
        md_Gif,
        [Description(Text = '\uEB45')]
        md_Golf_Course,
        [Description(Text = '\uE1B3')]
        md_Gps_Fixed,
        [Description(Text = '\uE1B4')]
        md_Gps_Not_Fixed,
        [Description(Text = '\uE1B5')]
        md_Gps_Off,
        [Description(Text = '\uE885')]
        md_Grade,
        [Description(Text = '\uE3E9')]
        md_Gradient,
        [Description(Text = '\uE3EA')]
        md_Grain,
        [Description(Text = '\uE1B8')]
        md_Graphic_Eq,
        [Description(Text = '\uE3EB')]
        md_Grid_Off,
        [Description(Text = '\uE3EC')]
        md_Grid_On,
        [Description(Text = '\uE7EF')]
        md_Group,
        [Description(Text = '\uE7F0')]
        md_Group_Add,
        [Description(Text = '\uE886')]
        md_Group_Work,
        [Description(Text = '\uE052')]
        md_Hd,
        [Description(Text = '\uE3ED')]
        md_Hdr_Off,
        [Description(Text = '\uE3EE')]
        md_Hdr_On,
        [Description(Text = '\uE3F1')]
        md_Hdr_Strong,
        [Description(Text = '\uE3F2')]
        md_Hdr_Weak,
        [Description(Text = '\uE310')]
        md_Headset,
        [Description(Text = '\uE311')]
        md_Headset_Mic,
        [Description(Text = '\uE3F3')]
        md_Healing,
        [Description(Text = '\uE023')]
        md_Hearing,
        [Description(Text = '\uE887')]
        md_Help,
        [Description(Text = '\uE8FD')]
        md_Help_Outline,
        [Description(Text = '\uE024')]
        md_High_Quality,
        [Description(Text = '\uE25F')]
        md_Highlight,
        [Description(Text = '\uE888')]
        md_Highlight_Off,
        [Description(Text = '\uE889')]
        md_History,
        [Description(Text = '\uE88A')]
        md_Home,
        [Description(Text = '\uEB46')]
        md_Hot_Tub,
        [Description(Text = '\uE53A')]
        md_Hotel,
        [Description(Text = '\uE88B')]
        md_Hourglass_Empty,
        [Description(Text = '\uE88C')]
        md_Hourglass_Full,
        [Description(Text = '\uE902')]
        md_Http,
        [Description(Text = '\uE88D')]
        md_Https,
        [Description(Text = '\uE3F4')]
        md_Image,
        [Description(Text = '\uE3F5')]
        md_Image_Aspect_Ratio,
        [Description(Text = '\uE0E0')]
        md_Import_Contacts,
        [Description(Text = '\uE0C3')]
        md_Import_Export,
        [Description(Text = '\uE912')]
        md_Important_Devices,
        [Description(Text = '\uE156')]
        md_Inbox,
        /// <summary>
        /// md_Indeterminate_Check_Box is E909, shared with talrarel_Budgeting_Forecasting.
        /// </summary>
        [Description(Text = '\uE909')]
        md_Indeterminate_Check_Box,
        [Description(Text = '\uE88E')]
        md_Info,
        [Description(Text = '\uE88F')]
        md_Info_Outline,
        [Description(Text = '\uE890')]
        md_Input,
        [Description(Text = '\uE24B')]
        md_Insert_Chart,
        [Description(Text = '\uE24C')]
        md_Insert_Comment,
        [Description(Text = '\uE24D')]
        md_Insert_Drive_File,
        [Description(Text = '\uE24E')]
        md_Insert_Emoticon,
        [Description(Text = '\uE24F')]
        md_Insert_Invitation,
        [Description(Text = '\uE250')]
        md_Insert_Link,
        [Description(Text = '\uE251')]
        md_Insert_Photo,
        [Description(Text = '\uE891')]
        md_Invert_Colors,
        [Description(Text = '\uE0C4')]
        md_Invert_Colors_Off,
        [Description(Text = '\uE3F6')]
        md_Iso,
        [Description(Text = '\uE312')]
        md_Keyboard,
        [Description(Text = '\uE313')]
        md_Keyboard_Arrow_Down,
        [Description(Text = '\uE314')]
        md_Keyboard_Arrow_Left,
        [Description(Text = '\uE315')]
        md_Keyboard_Arrow_Right,
        [Description(Text = '\uE316')]
        md_Keyboard_Arrow_Up,
        [Description(Text = '\uE317')]
        md_Keyboard_Backspace,
        [Description(Text = '\uE318')]
        md_Keyboard_Capslock,
        [Description(Text = '\uE31A')]
        md_Keyboard_Hide,
        [Description(Text = '\uE31B')]
        md_Keyboard_Return,
        [Description(Text = '\uE31C')]
        md_Keyboard_Tab,
        [Description(Text = '\uE31D')]
        md_Keyboard_Voice,
        [Description(Text = '\uEB47')]
        md_Kitchen,
        [Description(Text = '\uE892')]
        md_Label,
        [Description(Text = '\uE893')]
        md_Label_Outline,
        [Description(Text = '\uE3F7')]
        md_Landscape,
        [Description(Text = '\uE894')]
        md_Language,
        [Description(Text = '\uE31E')]
        md_Laptop,
        [Description(Text = '\uE31F')]
        md_Laptop_Chromebook,
        [Description(Text = '\uE320')]
        md_Laptop_Mac,
        [Description(Text = '\uE321')]
        md_Laptop_Windows,
        [Description(Text = '\uE5DD')]
        md_Last_Page,
        [Description(Text = '\uE895')]
        md_Launch,
        [Description(Text = '\uE53B')]
        md_Layers,
        [Description(Text = '\uE53C')]
        md_Layers_Clear,
        [Description(Text = '\uE3F8')]
        md_Leak_Add,
        [Description(Text = '\uE3F9')]
        md_Leak_Remove,
        [Description(Text = '\uE3FA')]
        md_Lens,
        [Description(Text = '\uE02E')]
        md_Library_Add,
        [Description(Text = '\uE02F')]
        md_Library_Books,
        [Description(Text = '\uE030')]
        md_Library_Music,
        /// <summary>
        /// md_Lightbulb_Outline is E90F, shared with talrarel_Submit. The two Line_ members below,
        /// E919 and E91A, match talrarel_Contact_Details and talrarel_Move_In.
        /// </summary>
        [Description(Text = '\uE90F')]
        md_Lightbulb_Outline,
        [Description(Text = '\uE919')]
        md_Line_Style,
        [Description(Text = '\uE91A')]
        md_Line_Weight,
        [Description(Text = '\uE260')]
        md_Linear_Scale,
        [Description(Text = '\uE157')]
        md_Link,
        [Description(Text = '\uE438')]
        md_Linked_Camera,
        [Description(Text = '\uE896')]
        md_List,
        [Description(Text = '\uE0C6')]
        md_Live_Help,
        /// <summary>
        /// md_Live_Tv is E639, shared with talrarel_Envelope.
        /// </summary>
        [Description(Text = '\uE639')]
        md_Live_Tv,
        [Description(Text = '\uE53F')]
        md_Local_Activity,
        [Description(Text = '\uE53D')]
        md_Local_Airport,
        [Description(Text = '\uE53E')]
        md_Local_Atm,
        [Description(Text = '\uE540')]
        md_Local_Bar,
        [Description(Text = '\uE541')]
        md_Local_Cafe,
        [Description(Text = '\uE542')]
        md_Local_Car_Wash,
        [Description(Text = '\uE543')]
        md_Local_Convenience_Store,
        /// <summary>
        /// md_Local_Dining is E556 but sits between Convenience_Store (E543) and Drink (E544). The
        /// Local_ characters are not in name order, so a neighbour's value says nothing about a new
        /// member's.
        /// </summary>
        [Description(Text = '\uE556')]
        md_Local_Dining,
        [Description(Text = '\uE544')]
        md_Local_Drink,
        [Description(Text = '\uE545')]
        md_Local_Florist,
        [Description(Text = '\uE546')]
        md_Local_Gas_Station,
        [Description(Text = '\uE547')]
        md_Local_Grocery_Store,
        [Description(Text = '\uE548')]
        md_Local_Hospital,
        [Description(Text = '\uE549')]
        md_Local_Hotel,
        [Description(Text = '\uE54A')]
        md_Local_Laundry_Service,
        [Description(Text = '\uE54B')]
        md_Local_Library,
        [Description(Text = '\uE54C')]
        md_Local_Mall,
        [Description(Text = '\uE54D')]
        md_Local_Movies,
        [Description(Text = '\uE54E')]
        md_Local_Offer,
        [Description(Text = '\uE54F')]
        md_Local_Parking,
        [Description(Text = '\uE550')]
        md_Local_Pharmacy,
        [Description(Text = '\uE551')]
        md_Local_Phone,
        [Description(Text = '\uE552')]
        md_Local_Pizza,
        [Description(Text = '\uE553')]
        md_Local_Play,
        [Description(Text = '\uE554')]
        md_Local_Post_Office,
        [Description(Text = '\uE555')]
        md_Local_Printshop,
        [Description(Text = '\uE557')]
        md_Local_See,
        [Description(Text = '\uE558')]
        md_Local_Shipping,
        [Description(Text = '\uE559')]
        md_Local_Taxi,
        [Description(Text = '\uE7F1')]
        md_Location_City,
        [Description(Text = '\uE1B6')]
        md_Location_Disabled,
        [Description(Text = '\uE0C7')]
        md_Location_Off,
        [Description(Text = '\uE0C8')]
        md_Location_On,
        [Description(Text = '\uE1B7')]
        md_Location_Searching,
        [Description(Text = '\uE897')]
        md_Lock,
        [Description(Text = '\uE898')]
        md_Lock_Open,
        [Description(Text = '\uE899')]
        md_Lock_Outline,
        /// <summary>
        /// md_Looks is E3FC, but md_Looks_3 after it is E3FB. Looks_4 to Looks_6 then run E3FD to
        /// E3FF, and One and Two are E400 and E401.
        /// </summary>
        [Description(Text = '\uE3FC')]
        md_Looks,
        [Description(Text = '\uE3FB')]
        md_Looks_3,
        [Description(Text = '\uE3FD')]
        md_Looks_4,
        [Description(Text = '\uE3FE')]
        md_Looks_5,
        [Description(Text = '\uE3FF')]
        md_Looks_6,
        [Description(Text = '\uE400')]
        md_Looks_One,
        [Description(Text = '\uE401')]
        md_Looks_Two,
        [Description(Text = '\uE028')]
        md_Loop,
        [Description(Text = '\uE402')]
        md_Loupe,
        [Description(Text = '\uE16D')]
        md_Low_Priority,
        [Description(Text = '\uE89A')]
        md_Loyalty,
        [Description(Text = '\uE158')]
        md_Mail,
        [Description(Text = '\uE0E1')]
        md_Mail_Outline,
        [Description(Text = '\uE55B')]
        md_Map,
        [Description(Text = '\uE159')]
        md_Markunread,
        [Description(Text = '\uE89B')]
        md_Markunread_Mailbox,
        [Description(Text = '\uE322')]
        md_Memory,
        [Description(Text = '\uE5D2')]
        md_Menu,
        [Description(Text = '\uE252')]
        md_Merge_Type,
        [Description(Text = '\uE0C9')]
        md_Message,
        [Description(Text = '\uE029')]
        md_Mic,
        [Description(Text = '\uE02A')]
        md_Mic_None,
        [Description(Text = '\uE02B')]
        md_Mic_Off,
        /// <summary>
        /// md_Mms is E618, the character of talrarel_View_Report.
        /// </summary>
        [Description(Text = '\uE618')]
        md_Mms,
        [Description(Text = '\uE253')]
        md_Mode_Comment,
        [Description(Text = '\uE254')]
        md_Mode_Edit,
        [Description(Text = '\uE263')]
        md_Monetization_On,
        [Description(Text = '\uE25C')]
        md_Money_Off,
        [Description(Text = '\uE403')]
        md_Monochrome_Photos,
        [Description(Text = '\uE7F2')]
        md_Mood,
        [Description(Text = '\uE7F3')]
        md_Mood_Bad,
        /// <summary>
        /// md_More is E619, shared with talrarel_User.
        /// </summary>
        [Description(Text = '\uE619')]
        md_More,
        [Description(Text = '\uE5D3')]
        md_More_Horiz,
        [Description(Text = '\uE5D4')]
        md_More_Vert,
        /// <summary>
        /// md_Motorcycle is E91B, shared with talrarel_Rental_Options. fa_Motorcycle is F21C and
        /// shares with no member.
        /// </summary>
        [Description(Text = '\uE91B')]
        md_Motorcycle,
        [Description(Text = '\uE323')]
        md_Mouse,
        [Description(Text = '\uE168')]
        md_Move_To_Inbox,
        [Description(Text = '\uE02C')]
        md_Movie,
        [Description(Text = '\uE404')]
        md_Movie_Creation,
        [Description(Text = '\uE43A')]
        md_Movie_Filter,
        [Description(Text = '\uE6DF')]
        md_Multiline_Chart,
        [Description(Text = '\uE405')]
        md_Music_Note,
        [Description(Text = '\uE063')]
        md_Music_Video,
        [Description(Text = '\uE55C')]
        md_My_Location,
        [Description(Text = '\uE406')]
        md_Nature,
        [Description(Text = '\uE407')]
        md_Nature_People,
        [Description(Text = '\uE408')]
        md_Navigate_Before,
        [Description(Text = '\uE409')]
        md_Navigate_Next,
        [Description(Text = '\uE55D')]
        md_Navigation,
        [Description(Text = '\uE569')]
        md_Near_Me,
        [Description(Text = '\uE1B9')]
        md_Network_Cell,
        /// <summary>
        /// md_Network_Check is E640 and md_Network_Locked is E61A, matching talrarel_Copy and
        /// talrarel_Units.
        /// </summary>
        [Description(Text = '\uE640')]
        md_Network_Check,
        [Description(Text = '\uE61A')]
        md_Network_Locked,
        [Description(Text = '\uE1BA')]
        md_Network_Wifi,
        [Description(Text = '\uE031')]
        md_New_Releases,
        [Description(Text = '\uE16A')]
        md_Next_Week,
        [Description(Text = '\uE1BB')]
        md_Nfc,
        [Description(Text = '\uE641')]
        md_No_Encryption,
        [Description(Text = '\uE0CC')]
        md_No_Sim,
        [Description(Text = '\uE033')]
        md_Not_Interested,
        [Description(Text = '\uE06F')]
        md_Note,
        [Description(Text = '\uE89C')]
        md_Note_Add,
        [Description(Text = '\uE7F4')]
        md_Notifications,
        [Description(Text = '\uE7F7')]
        md_Notifications_Active,
        [Description(Text = '\uE7F5')]
        md_Notifications_None,
        [Description(Text = '\uE7F6')]
        md_Notifications_Off,
        [Description(Text = '\uE7F8')]
        md_Notifications_Paused,
        /// <summary>
        /// md_Offline_Pin is E90A, shared with talrarel_Call_Center. Two members below,
        /// md_Ondemand_Video is E63A, shared with talrarel_Emails, and md_Opacity is E91C, shared
        /// with talrarel_Rent_Range.
        /// </summary>
        [Description(Text = '\uE90A')]
        md_Offline_Pin,
        [Description(Text = '\uE63A')]
        md_Ondemand_Video,
        [Description(Text = '\uE91C')]
        md_Opacity,
        [Description(Text = '\uE89D')]
        md_Open_In_Browser,
        [Description(Text = '\uE89E')]
        md_Open_In_New,
        [Description(Text = '\uE89F')]
        md_Open_With,
        [Description(Text = '\uE7F9')]
        md_Pages,
        [Description(Text = '\uE8A0')]
        md_Pageview,
        [Description(Text = '\uE40A')]
        md_Palette,
        /// <summary>
        /// md_Pan_Tool is E925, shared with talrarel_Save_And_Exit.
        /// </summary>
        [Description(Text = '\uE925')]
        md_Pan_Tool,
        [Description(Text = '\uE40B')]
        md_Panorama,
        [Description(Text = '\uE40C')]
        md_Panorama_Fish_Eye,
        [Description(Text = '\uE40D')]
        md_Panorama_Horizontal,
        [Description(Text = '\uE40E')]
        md_Panorama_Vertical,
        [Description(Text = '\uE40F')]
        md_Panorama_Wide_Angle,
        [Description(Text = '\uE7FA')]
        md_Party_Mode,
        [Description(Text = '\uE034')]
        md_Pause,
        [Description(Text = '\uE035')]
        md_Pause_Circle_Filled,
        [Description(Text = '\uE036')]
        md_Pause_Circle_Outline,
        [Description(Text = '\uE8A1')]
        md_Payment,
        [Description(Text = '\uE7FB')]
        md_People,
        [Description(Text = '\uE7FC')]
        md_People_Outline,
        [Description(Text = '\uE8A2')]
        md_Perm_Camera_Mic,
        [Description(Text = '\uE8A3')]
        md_Perm_Contact_Calendar,
        [Description(Text = '\uE8A4')]
        md_Perm_Data_Setting,
        [Description(Text = '\uE8A5')]
        md_Perm_Device_Information,
        [Description(Text = '\uE8A6')]
        md_Perm_Identity,
        [Description(Text = '\uE8A7')]
        md_Perm_Media,
        [Description(Text = '\uE8A8')]
        md_Perm_Phone_Msg,
        [Description(Text = '\uE8A9')]
        md_Perm_Scan_Wifi,
        [Description(Text = '\uE7FD')]
        md_Person,
        [Description(Text = '\uE7FE')]
        md_Person_Add,
        [Description(Text = '\uE7FF')]
        md_Person_Outline,
        [Description(Text = '\uE55A')]
        md_Person_Pin,
        [Description(Text = '\uE56A')]
        md_Person_Pin_Circle,
        /// <summary>
        /// md_Personal_Video is E63B, shared with talrarel_Edit. md_Pets below is E91D, shared with
        /// talrarel_Right_Arrow_Big.
        /// </summary>
        [Description(Text = '\uE63B')]
        md_Personal_Video,
        [Description(Text = '\uE91D')]
        md_Pets,
        [Description(Text = '\uE0CD')]
        md_Phone,
        [Description(Text = '\uE324')]
        md_Phone_Android,
        /// <summary>
        /// The phone members from Bluetooth_Speaker through Paused take E61B to E620, apart from
        /// md_Phone_Iphone (E325) among them. Each of those six code points is also a talrarel_
        /// member, talrarel_Trashcan through talrarel_Search.
        /// </summary>
        [Description(Text = '\uE61B')]
        md_Phone_Bluetooth_Speaker,
        [Description(Text = '\uE61C')]
        md_Phone_Forwarded,
        [Description(Text = '\uE61D')]
        md_Phone_In_Talk,
        [Description(Text = '\uE325')]
        md_Phone_Iphone,
        [Description(Text = '\uE61E')]
        md_Phone_Locked,
        [Description(Text = '\uE61F')]
        md_Phone_Missed,
        [Description(Text = '\uE620')]
        md_Phone_Paused,
        [Description(Text = '\uE326')]
        md_Phonelink,
        [Description(Text = '\uE0DB')]
        md_Phonelink_Erase,
        [Description(Text = '\uE0DC')]
        md_Phonelink_Lock,
        [Description(Text = '\uE327')]
        md_Phonelink_Off,
        [Description(Text = '\uE0DD')]
        md_Phonelink_Ring,
        [Description(Text = '\uE0DE')]
        md_Phonelink_Setup,
        [Description(Text = '\uE410')]
        md_Photo,
        [Description(Text = '\uE411')]
        md_Photo_Album,
        [Description(Text = '\uE412')]
        md_Photo_Camera,
        [Description(Text = '\uE43B')]
        md_Photo_Filter,
        [Description(Text = '\uE413')]
        md_Photo_Library,
        [Description(Text = '\uE432')]
        md_Photo_Size_Select_Actual,
        [Description(Text = '\uE433')]
        md_Photo_Size_Select_Large,
        [Description(Text = '\uE434')]
        md_Photo_Size_Select_Small,
        [Description(Text = '\uE415')]
        md_Picture_As_Pdf,
        [Description(Text = '\uE8AA')]
        md_Picture_In_Picture,
        /// <summary>
        /// md_Picture_In_Picture_Alt is E911, shared with talrarel_Lease_Document.
        /// </summary>
        [Description(Text = '\uE911')]
        md_Picture_In_Picture_Alt,
        [Description(Text = '\uE6C4')]
        md_Pie_Chart,
        [Description(Text = '\uE6C5')]
        md_Pie_Chart_Outlined,
        [Description(Text = '\uE55E')]
        md_Pin_Drop,
        [Description(Text = '\uE55F')]
        md_Place,
        [Description(Text = '\uE037')]
        md_Play_Arrow,
        [Description(Text = '\uE038')]
        md_Play_Circle_Filled,
        [Description(Text = '\uE039')]
        md_Play_Circle_Outline,
        /// <summary>
        /// md_Play_For_Work is E906, shared with talrarel_Setup.
        /// </summary>
        [Description(Text = '\uE906')]
        md_Play_For_Work,
        [Description(Text = '\uE03B')]
        md_Playlist_Add,
        [Description(Text = '\uE065')]
        md_Playlist_Add_Check,
        [Description(Text = '\uE05F')]
        md_Playlist_Play,
        [Description(Text = '\uE800')]
        md_Plus_One,
        [Description(Text = '\uE801')]
        md_Poll,
        [Description(Text = '\uE8AB')]
        md_Polymer,
        [Description(Text = '\uEB48')]
        md_Pool,
        [Description(Text = '\uE0CE')]
        md_Portable_Wifi_Off,
        [Description(Text = '\uE416')]
        md_Portrait,
        /// <summary>
        /// md_Power is E63C, shared with talrarel_Deals. md_Pregnant_Woman below is E91E, shared
        /// with talrarel_Send_Share_Icon.
        /// </summary>
        [Description(Text = '\uE63C')]
        md_Power,
        [Description(Text = '\uE336')]
        md_Power_Input,
        [Description(Text = '\uE8AC')]
        md_Power_Settings_New,
        [Description(Text = '\uE91E')]
        md_Pregnant_Woman,
        [Description(Text = '\uE0DF')]
        md_Present_To_All,
        [Description(Text = '\uE8AD')]
        md_Print,
        /// <summary>
        /// md_Priority_High is E645, shared with talrarel_Close. It is the highest md_ code point
        /// that meets the first talrarel_ block.
        /// </summary>
        [Description(Text = '\uE645')]
        md_Priority_High,
        [Description(Text = '\uE80B')]
        md_Public,
        [Description(Text = '\uE255')]
        md_Publish,
        [Description(Text = '\uE8AE')]
        md_Query_Builder,
        [Description(Text = '\uE8AF')]
        md_Question_Answer,
        [Description(Text = '\uE03C')]
        md_Queue,
        [Description(Text = '\uE03D')]
        md_Queue_Music,
        [Description(Text = '\uE066')]
        md_Queue_Play_Next,
        [Description(Text = '\uE03E')]
        md_Radio,
        [Description(Text = '\uE837')]
        md_Radio_Button_Checked,
        [Description(Text = '\uE836')]
        md_Radio_Button_Unchecked,
        [Description(Text = '\uE560')]
        md_Rate_Review,
        [Description(Text = '\uE8B0')]
        md_Receipt,
        [Description(Text = '\uE03F')]
        md_Recent_Actors,
        /// <summary>
        /// md_Record_Voice_Over is E91F, shared with talrarel_Sq_Ft.
        /// </summary>
        [Description(Text = '\uE91F')]
        md_Record_Voice_Over,
        [Description(Text = '\uE8B1')]
        md_Redeem,
        [Description(Text = '\uE15A')]
        md_Redo,
        [Description(Text = '\uE5D5')]
        md_Refresh,
        [Description(Text = '\uE15B')]
        md_Remove,
        [Description(Text = '\uE15C')]
        md_Remove_Circle,
        [Description(Text = '\uE15D')]
        md_Remove_Circle_Outline,
        [Description(Text = '\uE067')]
        md_Remove_From_Queue,
        [Description(Text = '\uE417')]
        md_Remove_Red_Eye,
        /// <summary>
        /// md_Remove_Shopping_Cart is E928, shared with talrarel_User_Logged_In.
        /// </summary>
        [Description(Text = '\uE928')]
        md_Remove_Shopping_Cart,
        [Description(Text = '\uE8FE')]
        md_Reorder,
        [Description(Text = '\uE040')]
        md_Repeat,
        [Description(Text = '\uE041')]
        md_Repeat_One,
        [Description(Text = '\uE042')]
        md_Replay,
        [Description(Text = '\uE059')]
        md_Replay_10,
        [Description(Text = '\uE05A')]
        md_Replay_30,
        [Description(Text = '\uE05B')]
        md_Replay_5,
        [Description(Text = '\uE15E')]
        md_Reply,
        [Description(Text = '\uE15F')]
        md_Reply_All,
        [Description(Text = '\uE160')]
        md_Report,
        [Description(Text = '\uE8B2')]
        md_Report_Problem,
        [Description(Text = '\uE56C')]
        md_Restaurant,
        [Description(Text = '\uE561')]
        md_Restaurant_Menu,
        [Description(Text = '\uE8B3')]
        md_Restore,
        /// <summary>
        /// md_Restore_Page is E929, shared with talrarel_Assistant3.
        /// </summary>
        [Description(Text = '\uE929')]
        md_Restore_Page,
        [Description(Text = '\uE0D1')]
        md_Ring_Volume,
        [Description(Text = '\uE8B4')]
        md_Room,
        [Description(Text = '\uEB49')]
        md_Room_Service,
        [Description(Text = '\uE418')]
        md_Rotate_90_Degrees_Ccw,
        [Description(Text = '\uE419')]
        md_Rotate_Left,
        [Description(Text = '\uE41A')]
        md_Rotate_Right,
        /// <summary>
        /// md_Rounded_Corner (E920) and md_Rowing (E921) share their characters with
        /// talrarel_Swap_User and talrarel_Crm_Queue.
        /// </summary>
        [Description(Text = '\uE920')]
        md_Rounded_Corner,
        [Description(Text = '\uE328')]
        md_Router,
        [Description(Text = '\uE921')]
        md_Rowing,
        [Description(Text = '\uE0E5')]
        md_Rss_Feed,
        /// <summary>
        /// md_Rv_Hookup is E642, shared with talrarel_Contacts_Alt.
        /// </summary>
        [Description(Text = '\uE642')]
        md_Rv_Hookup,
        [Description(Text = '\uE562')]
        md_Satellite,
        [Description(Text = '\uE161')]
        md_Save,
        [Description(Text = '\uE329')]
        md_Scanner,
        [Description(Text = '\uE8B5')]
        md_Schedule,
        [Description(Text = '\uE80C')]
        md_School,
        [Description(Text = '\uE1BE')]
        md_Screen_Lock_Landscape,
        [Description(Text = '\uE1BF')]
        md_Screen_Lock_Portrait,
        [Description(Text = '\uE1C0')]
        md_Screen_Lock_Rotation,
        [Description(Text = '\uE1C1')]
        md_Screen_Rotation,
        [Description(Text = '\uE0E2')]
        md_Screen_Share,
        /// <summary>
        /// md_Sd_Card is E623, shared with talrarel_Save_Alt. md_Sd_Storage is E1C2 and shares with
        /// no member.
        /// </summary>
        [Description(Text = '\uE623')]
        md_Sd_Card,
        [Description(Text = '\uE1C2')]
        md_Sd_Storage,
        [Description(Text = '\uE8B6')]
        md_Search,
        [Description(Text = '\uE32A')]
        md_Security,
        [Description(Text = '\uE162')]
        md_Select_All,
        [Description(Text = '\uE163')]
        md_Send,
        [Description(Text = '\uE811')]
        md_Sentiment_Dissatisfied,
        [Description(Text = '\uE812')]
        md_Sentiment_Neutral,
        [Description(Text = '\uE813')]
        md_Sentiment_Satisfied,
        [Description(Text = '\uE814')]
        md_Sentiment_Very_Dissatisfied,
        [Description(Text = '\uE815')]
        md_Sentiment_Very_Satisfied,
        [Description(Text = '\uE8B8')]
        md_Settings,
        [Description(Text = '\uE8B9')]
        md_Settings_Applications,
        [Description(Text = '\uE8BA')]
        md_Settings_Backup_Restore,
        [Description(Text = '\uE8BB')]
        md_Settings_Bluetooth,
        /// <summary>
        /// md_Settings_Brightness is E8BD and md_Settings_Cell after it is E8BC, another pair
        /// declared against code-point order.
        /// </summary>
        [Description(Text = '\uE8BD')]
        md_Settings_Brightness,
        [Description(Text = '\uE8BC')]
        md_Settings_Cell,
        [Description(Text = '\uE8BE')]
        md_Settings_Ethernet,
        [Description(Text = '\uE8BF')]
        md_Settings_Input_Antenna,
        [Description(Text = '\uE8C0')]
        md_Settings_Input_Component,
        [Description(Text = '\uE8C1')]
        md_Settings_Input_Composite,
        [Description(Text = '\uE8C2')]
        md_Settings_Input_Hdmi,
        [Description(Text = '\uE8C3')]
        md_Settings_Input_Svideo,
        [Description(Text = '\uE8C4')]
        md_Settings_Overscan,
        [Description(Text = '\uE8C5')]
        md_Settings_Phone,
        [Description(Text = '\uE8C6')]
        md_Settings_Power,
        [Description(Text = '\uE8C7')]
        md_Settings_Remote,
        [Description(Text = '\uE1C3')]
        md_Settings_System_Daydream,
        [Description(Text = '\uE8C8')]
        md_Settings_Voice,
        [Description(Text = '\uE80D')]
        md_Share,
        [Description(Text = '\uE8C9')]
        md_Shop,
        [Description(Text = '\uE8CA')]
        md_Shop_Two,
        [Description(Text = '\uE8CB')]
        md_Shopping_Basket,
        [Description(Text = '\uE8CC')]
        md_Shopping_Cart,
        [Description(Text = '\uE261')]
        md_Short_Text,
        [Description(Text = '\uE6E1')]
        md_Show_Chart,
        [Description(Text = '\uE043')]
        md_Shuffle,
        [Description(Text = '\uE1C8')]
        md_Signal_Cellular_4_Bar,
        [Description(Text = '\uE1CD')]
        md_Signal_Cellular_Connected_No_Internet_4_Bar,
        [Description(Text = '\uE1CE')]
        md_Signal_Cellular_No_Sim,
        [Description(Text = '\uE1CF')]
        md_Signal_Cellular_Null,
        [Description(Text = '\uE1D0')]
        md_Signal_Cellular_Off,
        [Description(Text = '\uE1D8')]
        md_Signal_Wifi_4_Bar,
        [Description(Text = '\uE1D9')]
        md_Signal_Wifi_4_Bar_Lock,
        [Description(Text = '\uE1DA')]
        md_Signal_Wifi_Off,
        [Description(Text = '\uE32B')]
        md_Sim_Card,
        /// <summary>
        /// md_Sim_Card_Alert is E624, shared with talrarel_Reports.
        /// </summary>
        [Description(Text = '\uE624')]
        md_Sim_Card_Alert,
        [Description(Text = '\uE044')]
        md_Skip_Next,
        [Description(Text = '\uE045')]
        md_Skip_Previous,
        [Description(Text = '\uE41B')]
        md_Slideshow,
        [Description(Text = '\uE068')]
        md_Slow_Motion_Video,
        [Description(Text = '\uE32C')]
        md_Smartphone,
        [Description(Text = '\uEB4A')]
        md_Smoke_Free,
        [Description(Text = '\uEB4B')]
        md_Smoking_Rooms,
        /// <summary>
        /// md_Sms (E625) and md_Sms_Failed (E626) share their characters with talrarel_Rent and
        /// talrarel_Refresh.
        /// </summary>
        [Description(Text = '\uE625')]
        md_Sms,
        [Description(Text = '\uE626')]
        md_Sms_Failed,
        [Description(Text = '\uE046')]
        md_Snooze,
        [Description(Text = '\uE164')]
        md_Sort,
        [Description(Text = '\uE053')]
        md_Sort_By_Alpha,
        /// <summary>
        /// md_Spa holds EB4C, the highest md_ code point. No member of the enum has a character
        /// between EB4C and F000, where the fa_ run begins.
        /// </summary>
        [Description(Text = '\uEB4C')]
        md_Spa,
        [Description(Text = '\uE256')]
        md_Space_Bar,
        [Description(Text = '\uE32D')]
        md_Speaker,
        [Description(Text = '\uE32E')]
        md_Speaker_Group,
        [Description(Text = '\uE8CD')]
        md_Speaker_Notes,
        /// <summary>
        /// md_Speaker_Notes_Off is E92A, shared with talrarel_Logout_Continue_Landing_Screen.
        /// </summary>
        [Description(Text = '\uE92A')]
        md_Speaker_Notes_Off,
        [Description(Text = '\uE0D2')]
        md_Speaker_Phone,
        [Description(Text = '\uE8CE')]
        md_Spellcheck,
        /// <summary>
        /// md_Star is E838, md_Star_Border is E83A and md_Star_Half is E839, so the half star sits
        /// between the other two in code point while being declared last.
        /// </summary>
        [Description(Text = '\uE838')]
        md_Star,
        [Description(Text = '\uE83A')]
        md_Star_Border,
        [Description(Text = '\uE839')]
        md_Star_Half,
        [Description(Text = '\uE8D0')]
        md_Stars,
        [Description(Text = '\uE0D3')]
        md_Stay_Current_Landscape,
        [Description(Text = '\uE0D4')]
        md_Stay_Current_Portrait,
        [Description(Text = '\uE0D5')]
        md_Stay_Primary_Landscape,
        [Description(Text = '\uE0D6')]
        md_Stay_Primary_Portrait,
        [Description(Text = '\uE047')]
        md_Stop,
        [Description(Text = '\uE0E3')]
        md_Stop_Screen_Share,
        [Description(Text = '\uE1DB')]
        md_Storage,
        [Description(Text = '\uE8D1')]
        md_Store,
        [Description(Text = '\uE563')]
        md_Store_Mall_Directory,
        [Description(Text = '\uE41C')]
        md_Straighten,
        [Description(Text = '\uE56E')]
        md_Streetview,
        [Description(Text = '\uE257')]
        md_Strikethrough_S,
        [Description(Text = '\uE41D')]
        md_Style,
        [Description(Text = '\uE5D9')]
        md_Subdirectory_Arrow_Left,
        [Description(Text = '\uE5DA')]
        md_Subdirectory_Arrow_Right,
        [Description(Text = '\uE8D2')]
        md_Subject,
        [Description(Text = '\uE064')]
        md_Subscriptions,
        [Description(Text = '\uE048')]
        md_Subtitles,
        [Description(Text = '\uE56F')]
        md_Subway,
        [Description(Text = '\uE8D3')]
        md_Supervisor_Account,
        [Description(Text = '\uE049')]
        md_Surround_Sound,
        [Description(Text = '\uE0D7')]
        md_Swap_Calls,
        [Description(Text = '\uE8D4')]
        md_Swap_Horiz,
        [Description(Text = '\uE8D5')]
        md_Swap_Vert,
        [Description(Text = '\uE8D6')]
        md_Swap_Vertical_Circle,
        [Description(Text = '\uE41E')]
        md_Switch_Camera,
        [Description(Text = '\uE41F')]
        md_Switch_Video,
        /// <summary>
        /// md_Sync, md_Sync_Disabled, md_Sync_Problem and md_System_Update take E627 to E62A, the
        /// characters of talrarel_Proposals, talrarel_Properties, talrarel_Phone and
        /// talrarel_Options.
        /// </summary>
        [Description(Text = '\uE627')]
        md_Sync,
        [Description(Text = '\uE628')]
        md_Sync_Disabled,
        [Description(Text = '\uE629')]
        md_Sync_Problem,
        [Description(Text = '\uE62A')]
        md_System_Update,
        [Description(Text = '\uE8D7')]
        md_System_Update_Alt,
        [Description(Text = '\uE8D8')]
        md_Tab,
        [Description(Text = '\uE8D9')]
        md_Tab_Unselected,
        [Description(Text = '\uE32F')]
        md_Tablet,
        [Description(Text = '\uE330')]
        md_Tablet_Android,
        [Description(Text = '\uE331')]
        md_Tablet_Mac,
        [Description(Text = '\uE420')]
        md_Tag_Faces,
        /// <summary>
        /// md_Tap_And_Play is E62B, also talrarel_Notifications. md_Time_To_Leave further on is
        /// E62C, also talrarel_New_Task.
        /// </summary>
        [Description(Text = '\uE62B')]
        md_Tap_And_Play,
        [Description(Text = '\uE564')]
        md_Terrain,
        [Description(Text = '\uE262')]
        md_Text_Fields,
        [Description(Text = '\uE165')]
        md_Text_Format,
        [Description(Text = '\uE0D8')]
        md_Textsms,
        [Description(Text = '\uE421')]
        md_Texture,
        [Description(Text = '\uE8DA')]
        md_Theaters,
        [Description(Text = '\uE8DB')]
        md_Thumb_Down,
        [Description(Text = '\uE8DC')]
        md_Thumb_Up,
        [Description(Text = '\uE8DD')]
        md_Thumbs_Up_Down,
        [Description(Text = '\uE62C')]
        md_Time_To_Leave,
        [Description(Text = '\uE422')]
        md_Timelapse,
        /// <summary>
        /// md_Timeline is E922, shared with talrarel_Package_Pickup.
        /// </summary>
        [Description(Text = '\uE922')]
        md_Timeline,
        /// <summary>
        /// md_Timer is E425, while md_Timer_10 and md_Timer_3 after it are E423 and E424.
        /// md_Timer_Off returns to E426.
        /// </summary>
        [Description(Text = '\uE425')]
        md_Timer,
        [Description(Text = '\uE423')]
        md_Timer_10,
        [Description(Text = '\uE424')]
        md_Timer_3,
        [Description(Text = '\uE426')]
        md_Timer_Off,
        [Description(Text = '\uE264')]
        md_Title,
        [Description(Text = '\uE8DE')]
        md_Toc,
        [Description(Text = '\uE8DF')]
        md_Today,
        [Description(Text = '\uE8E0')]
        md_Toll,
        [Description(Text = '\uE427')]
        md_Tonality,
        /// <summary>
        /// md_Touch_App is E913, shared with talrarel_Cafe.
        /// </summary>
        [Description(Text = '\uE913')]
        md_Touch_App,
        [Description(Text = '\uE332')]
        md_Toys,
        [Description(Text = '\uE8E1')]
        md_Track_Changes,
        [Description(Text = '\uE565')]
        md_Traffic,
        [Description(Text = '\uE570')]
        md_Train,
        [Description(Text = '\uE571')]
        md_Tram,
        [Description(Text = '\uE572')]
        md_Transfer_Within_A_Station,
        [Description(Text = '\uE428')]
        md_Transform,
        [Description(Text = '\uE8E2')]
        md_Translate,
        [Description(Text = '\uE8E3')]
        md_Trending_Down,
        [Description(Text = '\uE8E4')]
        md_Trending_Flat,
        [Description(Text = '\uE8E5')]
        md_Trending_Up,
        [Description(Text = '\uE429')]
        md_Tune,
        [Description(Text = '\uE8E6')]
        md_Turned_In,
        [Description(Text = '\uE8E7')]
        md_Turned_In_Not,
        [Description(Text = '\uE333')]
        md_Tv,
        [Description(Text = '\uE169')]
        md_Unarchive,
        [Description(Text = '\uE166')]
        md_Undo,
        [Description(Text = '\uE5D6')]
        md_Unfold_Less,
        [Description(Text = '\uE5D7')]
        md_Unfold_More,
        [Description(Text = '\uE923')]
        md_Update,
        [Description(Text = '\uE1E0')]
        md_Usb,
        [Description(Text = '\uE8E8')]
        md_Verified_User,
        [Description(Text = '\uE258')]
        md_Vertical_Align_Bottom,
        [Description(Text = '\uE259')]
        md_Vertical_Align_Center,
        [Description(Text = '\uE25A')]
        md_Vertical_Align_Top,
        /// <summary>
        /// md_Vibration is E62D, shared with talrarel_Navigate.
        /// </summary>
        [Description(Text = '\uE62D')]
        md_Vibration,
        [Description(Text = '\uE070')]
        md_Video_Call,
        [Description(Text = '\uE071')]
        md_Video_Label,
        [Description(Text = '\uE04A')]
        md_Video_Library,
        [Description(Text = '\uE04B')]
        md_Videocam,
        [Description(Text = '\uE04C')]
        md_Videocam_Off,
        [Description(Text = '\uE338')]
        md_Videogame_Asset,
        [Description(Text = '\uE8E9')]
        md_View_Agenda,
        [Description(Text = '\uE8EA')]
        md_View_Array,
        [Description(Text = '\uE8EB')]
        md_View_Carousel,
        [Description(Text = '\uE8EC')]
        md_View_Column,
        [Description(Text = '\uE42A')]
        md_View_Comfy,
        [Description(Text = '\uE42B')]
        md_View_Compact,
        [Description(Text = '\uE8ED')]
        md_View_Day,
        [Description(Text = '\uE8EE')]
        md_View_Headline,
        [Description(Text = '\uE8EF')]
        md_View_List,
        [Description(Text = '\uE8F0')]
        md_View_Module,
        [Description(Text = '\uE8F1')]
        md_View_Quilt,
        [Description(Text = '\uE8F2')]
        md_View_Stream,
        [Description(Text = '\uE8F3')]
        md_View_Week,
        [Description(Text = '\uE435')]
        md_Vignette,
        [Description(Text = '\uE8F4')]
        md_Visibility,
        [Description(Text = '\uE8F5')]
        md_Visibility_Off,
        /// <summary>
        /// md_Voice_Chat is E62E and md_Vpn_Lock further on is E62F, the characters of
        /// talrarel_Menu_Collapse and talrarel_Mail_Merge.
        /// </summary>
        [Description(Text = '\uE62E')]
        md_Voice_Chat,
        [Description(Text = '\uE0D9')]
        md_Voicemail,
        [Description(Text = '\uE04D')]
        md_Volume_Down,
        [Description(Text = '\uE04E')]
        md_Volume_Mute,
        [Description(Text = '\uE04F')]
        md_Volume_Off,
        [Description(Text = '\uE050')]
        md_Volume_Up,
        [Description(Text = '\uE0DA')]
        md_Vpn_Key,
        [Description(Text = '\uE62F')]
        md_Vpn_Lock,
        [Description(Text = '\uE1BC')]
        md_Wallpaper,
        [Description(Text = '\uE002')]
        md_Warning,
        [Description(Text = '\uE334')]
        md_Watch,
        /// <summary>
        /// md_Watch_Later is E924, shared with talrarel_Top_Right_Login.
        /// </summary>
        [Description(Text = '\uE924')]
        md_Watch_Later,
        [Description(Text = '\uE42C')]
        md_Wb_Auto,
        [Description(Text = '\uE42D')]
        md_Wb_Cloudy,
        [Description(Text = '\uE42E')]
        md_Wb_Incandescent,
        [Description(Text = '\uE436')]
        md_Wb_Iridescent,
        [Description(Text = '\uE430')]
        md_Wb_Sunny,
        /// <summary>
        /// md_Wc is E63D and md_Wifi further below is E63E, shared with talrarel_Customers and
        /// talrarel_Create.
        /// </summary>
        [Description(Text = '\uE63D')]
        md_Wc,
        [Description(Text = '\uE051')]
        md_Web,
        [Description(Text = '\uE069')]
        md_Web_Asset,
        [Description(Text = '\uE16B')]
        md_Weekend,
        [Description(Text = '\uE80E')]
        md_Whatshot,
        [Description(Text = '\uE1BD')]
        md_Widgets,
        [Description(Text = '\uE63E')]
        md_Wifi,
        [Description(Text = '\uE1E1')]
        md_Wifi_Lock,
        [Description(Text = '\uE1E2')]
        md_Wifi_Tethering,
        [Description(Text = '\uE8F9')]
        md_Work,
        [Description(Text = '\uE25B')]
        md_Wrap_Text,
        [Description(Text = '\uE8FA')]
        md_Youtube_Searched_For,
        /// <summary>
        /// md_Zoom_In is E8FF. md_Zoom_Out below is E900, the first code point of the second
        /// talrarel_ block, and so the same character as talrarel_Cash_Management.
        /// </summary>
        [Description(Text = '\uE8FF')]
        md_Zoom_In,
        [Description(Text = '\uE900')]
        md_Zoom_Out,
        /// <summary>
        /// The last md_ member, value 1661. The 932 md_ members sit between the fa_ run and the
        /// talrarel_ run, whose first member, talrarel_Single_Family, is 1662.
        /// </summary>
        [Description(Text = '\uE56B')]
        md_Zoom_Out_Map,

        /// <summary>
        /// talrarel_ members in this block take E600 to E66F. The sequence skips some code points,
        /// for example E601 and E604, so counting from E600 does not give a member's character.
        /// Read the value from the attribute.
        /// </summary>
        [Description(Text = '\uE600')]
        talrarel_Single_Family,
        /// <summary>
        /// talrarel_Investorplus is E602 and value 1663. E601 is skipped, so this member's value is
        /// one above talrarel_Single_Family's while its character is two above.
        /// </summary>
        [Description(Text = '\uE602')]
        talrarel_Investorplus,
        [Description(Text = '\uE603')]
        talrarel_Bi,
        /// <summary>
        /// After E604 is skipped, the chart members run E605 to E60D without gaps. No md_ member
        /// uses any talrarel_ code point below E60E, so these first members are unique to their
        /// set.
        /// </summary>
        [Description(Text = '\uE605')]
        talrarel_Chart_Stacked_Column,
        [Description(Text = '\uE606')]
        talrarel_Chart_Pie,
        [Description(Text = '\uE607')]
        talrarel_Chart_Line,
        [Description(Text = '\uE608')]
        talrarel_Chart_Funnel,
        [Description(Text = '\uE609')]
        talrarel_Chart_Donut,
        [Description(Text = '\uE60A')]
        talrarel_Chart_Column,
        [Description(Text = '\uE60B')]
        talrarel_Chart_Bar,
        [Description(Text = '\uE60C')]
        talrarel_Chart_Stacked_Bar,
        [Description(Text = '\uE60D')]
        talrarel_Chart_Area,
        /// <summary>
        /// Numeric names like talrarel_100 or talrarel_50_100 are used as they stand. Their
        /// character comes only from the attribute value.
        /// </summary>
        [Description(Text = '\uE60E')]
        talrarel_100,
        /// <summary>
        /// talrarel_50 is E60F, the character of md_Bluetooth_Audio. talrarel_33 below it is E610,
        /// the character of md_Disc_Full.
        /// </summary>
        [Description(Text = '\uE60F')]
        talrarel_50,
        [Description(Text = '\uE610')]
        talrarel_33,
        /// <summary>
        /// talrarel_50_100 through talrarel_100_70_100_50 take E611 to E616. Each of these is also
        /// used by an md_ member: Do_Not_Disturb_Alt, Do_Not_Disturb, Drive_Eta, Event_Available,
        /// Event_Busy and Event_Note, in that order.
        /// </summary>
        [Description(Text = '\uE611')]
        talrarel_50_100,
        [Description(Text = '\uE612')]
        talrarel_100_50,
        [Description(Text = '\uE613')]
        talrarel_33_100,
        [Description(Text = '\uE614')]
        talrarel_100_33,
        [Description(Text = '\uE615')]
        talrarel_100_50_100_70,
        [Description(Text = '\uE616')]
        talrarel_100_70_100_50,
        /// <summary>
        /// talrarel_Caldanex is E617, also md_Folder_Special.
        /// </summary>
        [Description(Text = '\uE617')]
        talrarel_Caldanex,
        /// <summary>
        /// From talrarel_View_Report at E618, the block climbs by one code point per member through
        /// E645. In that stretch, only E621 and E622, talrarel_Search_Alt and talrarel_Save, have
        /// no md_ member with the same character.
        /// </summary>
        [Description(Text = '\uE618')]
        talrarel_View_Report,
        [Description(Text = '\uE619')]
        talrarel_User,
        [Description(Text = '\uE61A')]
        talrarel_Units,
        [Description(Text = '\uE61B')]
        talrarel_Trashcan,
        [Description(Text = '\uE61C')]
        talrarel_Subsidiaries,
        /// <summary>
        /// talrarel_Spinner is E61D, also md_Phone_In_Talk. fa_Spinner is a separate F110.
        /// </summary>
        [Description(Text = '\uE61D')]
        talrarel_Spinner,
        [Description(Text = '\uE61E')]
        talrarel_Settings,
        [Description(Text = '\uE61F')]
        talrarel_Settings_Alt,
        [Description(Text = '\uE620')]
        talrarel_Search,
        [Description(Text = '\uE621')]
        talrarel_Search_Alt,
        [Description(Text = '\uE622')]
        talrarel_Save,
        [Description(Text = '\uE623')]
        talrarel_Save_Alt,
        [Description(Text = '\uE624')]
        talrarel_Reports,
        [Description(Text = '\uE625')]
        talrarel_Rent,
        [Description(Text = '\uE626')]
        talrarel_Refresh,
        [Description(Text = '\uE627')]
        talrarel_Proposals,
        [Description(Text = '\uE628')]
        talrarel_Properties,
        [Description(Text = '\uE629')]
        talrarel_Phone,
        [Description(Text = '\uE62A')]
        talrarel_Options,
        [Description(Text = '\uE62B')]
        talrarel_Notifications,
        [Description(Text = '\uE62C')]
        talrarel_New_Task,
        [Description(Text = '\uE62D')]
        talrarel_Navigate,
        [Description(Text = '\uE62E')]
        talrarel_Menu_Collapse,
        [Description(Text = '\uE62F')]
        talrarel_Mail_Merge,
        /// <summary>
        /// talrarel_Leases begins the eight-member stretch E630 to E637 that matches the md_
        /// Airline_Seat run one for one.
        /// </summary>
        [Description(Text = '\uE630')]
        talrarel_Leases,
        [Description(Text = '\uE631')]
        talrarel_Leases_Alt,
        [Description(Text = '\uE632')]
        talrarel_Leads,
        [Description(Text = '\uE633')]
        talrarel_Leads_Alt,
        [Description(Text = '\uE634')]
        talrarel_Home,
        [Description(Text = '\uE635')]
        talrarel_Home_Alt,
        [Description(Text = '\uE636')]
        talrarel_Folder,
        [Description(Text = '\uE637')]
        talrarel_Filter_Search,
        [Description(Text = '\uE638')]
        talrarel_Filter_Search_Alt,
        [Description(Text = '\uE639')]
        talrarel_Envelope,
        [Description(Text = '\uE63A')]
        talrarel_Emails,
        [Description(Text = '\uE63B')]
        talrarel_Edit,
        [Description(Text = '\uE63C')]
        talrarel_Deals,
        [Description(Text = '\uE63D')]
        talrarel_Customers,
        [Description(Text = '\uE63E')]
        talrarel_Create,
        [Description(Text = '\uE63F')]
        talrarel_Costs,
        [Description(Text = '\uE640')]
        talrarel_Copy,
        [Description(Text = '\uE641')]
        talrarel_Contacts,
        [Description(Text = '\uE642')]
        talrarel_Contacts_Alt,
        [Description(Text = '\uE643')]
        talrarel_Contacts_Alt_2,
        [Description(Text = '\uE644')]
        talrarel_Clauses,
        /// <summary>
        /// talrarel_Close at E645 is the last character in this block that an md_ member also uses,
        /// md_Priority_High. From talrarel_Close_Alt at E646 to the end of the block, no md_ member
        /// has the same code point.
        /// </summary>
        [Description(Text = '\uE645')]
        talrarel_Close,
        [Description(Text = '\uE646')]
        talrarel_Close_Alt,
        [Description(Text = '\uE647')]
        talrarel_Checkmark,
        [Description(Text = '\uE648')]
        talrarel_Checkmark_Alt,
        [Description(Text = '\uE649')]
        talrarel_Cancel,
        [Description(Text = '\uE64A')]
        talrarel_Calendar,
        /// <summary>
        /// In this block each _Alt member is one code point above its base name, as with
        /// talrarel_Calendar at E64A and this member at E64B. talrarel_Contacts_Alt_2 is likewise
        /// one above talrarel_Contacts_Alt. Nothing enforces this; each value is written out in its
        /// own attribute.
        /// </summary>
        [Description(Text = '\uE64B')]
        talrarel_Calendar_Alt,
        [Description(Text = '\uE64C')]
        talrarel_Attachments,
        /// <summary>
        /// The four arrow members go Up E64D, Right E64E, Left E64F, Down E650, an order that is
        /// not alphabetical. The second block adds talrarel_Left_Arrow_Big and
        /// talrarel_Right_Arrow_Big at E917 and E91D.
        /// </summary>
        [Description(Text = '\uE64D')]
        talrarel_Arrow_Up,
        [Description(Text = '\uE64E')]
        talrarel_Arrow_Right,
        [Description(Text = '\uE64F')]
        talrarel_Arrow_Left,
        [Description(Text = '\uE650')]
        talrarel_Arrow_Down,
        [Description(Text = '\uE651')]
        talrarel_Applications,
        [Description(Text = '\uE652')]
        talrarel_Amendments,
        [Description(Text = '\uE653')]
        talrarel_Add_New,
        [Description(Text = '\uE654')]
        talrarel_Activities,
        [Description(Text = '\uE655')]
        talrarel_Activities_Alt,
        [Description(Text = '\uE656')]
        talrarel_Discussions,
        [Description(Text = '\uE657')]
        talrarel_Add_Discussion,
        [Description(Text = '\uE658')]
        talrarel_Workflow,
        [Description(Text = '\uE659')]
        talrarel_Workflow_Step,
        /// <summary>
        /// talrarel_Workflow_Approval at E65A is followed by talrarel_Compliance_Manager at E65E,
        /// because E65B, E65C and E65D are skipped. Their values, 1750 and 1751, are adjacent while
        /// their characters are four apart.
        /// </summary>
        [Description(Text = '\uE65A')]
        talrarel_Workflow_Approval,
        [Description(Text = '\uE65E')]
        talrarel_Compliance_Manager,
        /// <summary>
        /// talrarel_Concierge is E65F and talrarel_Amenity_Calendar is E661, with E660 skipped
        /// between them.
        /// </summary>
        [Description(Text = '\uE65F')]
        talrarel_Concierge,
        [Description(Text = '\uE661')]
        talrarel_Amenity_Calendar,
        [Description(Text = '\uE662')]
        talrarel_Procuretopay,
        [Description(Text = '\uE663')]
        talrarel_Add_Charge,
        [Description(Text = '\uE664')]
        talrarel_Circle_Right2,
        [Description(Text = '\uE665')]
        talrarel_Condo_Owner,
        [Description(Text = '\uE666')]
        talrarel_Drawer,
        [Description(Text = '\uE667')]
        talrarel_File_Presentation,
        [Description(Text = '\uE668')]
        talrarel_Vcard,
        [Description(Text = '\uE669')]
        talrarel_Post_Charge,
        /// <summary>
        /// Near the end of the block, E66B and E66D are skipped. talrarel_Maintenance is E66A,
        /// talrarel_Key is E66C and talrarel_Construction_Mgmt is E66E.
        /// </summary>
        [Description(Text = '\uE66A')]
        talrarel_Maintenance,
        [Description(Text = '\uE66C')]
        talrarel_Key,
        [Description(Text = '\uE66E')]
        talrarel_Construction_Mgmt,
        /// <summary>
        /// talrarel_Clients at E66F closes the first block as value 1765. Its 104 members cover the
        /// 112 code points from E600 to E66F; the eight skipped ones are E601, E604, E65B to E65D,
        /// E660, E66B and E66D.
        /// </summary>
        [Description(Text = '\uE66F')]
        talrarel_Clients,

        /// <summary>
        /// The second talrarel_ block starts again at E900, which overlaps md_ code points such as
        /// md_Http at E902 and md_Update at E923.
        /// </summary>
        [Description(Text = '\uE900')]
        talrarel_Cash_Management,
        /// <summary>
        /// talrarel_Hris at E901 and talrarel_Floorplan at E907 are the only characters from E900
        /// to E90F that no md_ member also uses.
        /// </summary>
        [Description(Text = '\uE901')]
        talrarel_Hris,
        [Description(Text = '\uE902')]
        talrarel_Bath,
        /// <summary>
        /// talrarel_Custom_Tokens_Upload is E903, the same code point as md_Event_Seat.
        /// talrarel_Custom_Tokens after it is E904, the same as md_Flight_Land.
        /// </summary>
        [Description(Text = '\uE903')]
        talrarel_Custom_Tokens_Upload,
        [Description(Text = '\uE904')]
        talrarel_Custom_Tokens,
        /// <summary>
        /// talrarel_Bed is E905, shared with md_Flight_Takeoff. fa_Bed is F236, so the two bed
        /// members have different characters and need different fonts.
        /// </summary>
        [Description(Text = '\uE905')]
        talrarel_Bed,
        [Description(Text = '\uE906')]
        talrarel_Setup,
        /// <summary>
        /// talrarel_Floorplan is E907, while talrarel_Floorplan2 is E915, eight members further
        /// down. E915 is also md_Compare_Arrows, so of the two only this one belongs to a single
        /// set.
        /// </summary>
        [Description(Text = '\uE907')]
        talrarel_Floorplan,
        [Description(Text = '\uE908')]
        talrarel_Stacking_Plan,
        [Description(Text = '\uE909')]
        talrarel_Budgeting_Forecasting,
        [Description(Text = '\uE90A')]
        talrarel_Call_Center,
        /// <summary>
        /// talrarel_Delete (E90B) and talrarel_Charges (E90C) share their characters with
        /// md_All_Out and md_Copyright. talrarel_Trashcan in the first block is a separate E61B.
        /// </summary>
        [Description(Text = '\uE90B')]
        talrarel_Delete,
        [Description(Text = '\uE90C')]
        talrarel_Charges,
        [Description(Text = '\uE90D')]
        talrarel_Email,
        [Description(Text = '\uE90E')]
        talrarel_Explore_Property,
        [Description(Text = '\uE90F')]
        talrarel_Submit,
        /// <summary>
        /// From talrarel_Signature upward, E910 has no md_ twin, each code point from E911 to E92B
        /// has one, and everything from E92C on is unshared.
        /// </summary>
        [Description(Text = '\uE910')]
        talrarel_Signature,
        [Description(Text = '\uE911')]
        talrarel_Lease_Document,
        [Description(Text = '\uE912')]
        talrarel_Community,
        [Description(Text = '\uE913')]
        talrarel_Cafe,
        /// <summary>
        /// talrarel_Agent is E914, the character of md_Accessible. talrarel_Community two members
        /// above is E912, the character of md_Important_Devices.
        /// </summary>
        [Description(Text = '\uE914')]
        talrarel_Agent,
        [Description(Text = '\uE915')]
        talrarel_Floorplan2,
        [Description(Text = '\uE916')]
        talrarel_Guest_Card,
        [Description(Text = '\uE917')]
        talrarel_Left_Arrow_Big,
        /// <summary>
        /// talrarel_Availability at E918 and talrarel_Left_Arrow_Big at E917 match md_Donut_Small
        /// and md_Donut_Large.
        /// </summary>
        [Description(Text = '\uE918')]
        talrarel_Availability,
        [Description(Text = '\uE919')]
        talrarel_Contact_Details,
        [Description(Text = '\uE91A')]
        talrarel_Move_In,
        [Description(Text = '\uE91B')]
        talrarel_Rental_Options,
        /// <summary>
        /// talrarel_Rent_Range is E91C, the character of md_Opacity. talrarel_Rent in the first
        /// block is E625, itself shared with md_Sms.
        /// </summary>
        [Description(Text = '\uE91C')]
        talrarel_Rent_Range,
        [Description(Text = '\uE91D')]
        talrarel_Right_Arrow_Big,
        [Description(Text = '\uE91E')]
        talrarel_Send_Share_Icon,
        [Description(Text = '\uE91F')]
        talrarel_Sq_Ft,
        [Description(Text = '\uE920')]
        talrarel_Swap_User,
        /// <summary>
        /// talrarel_Crm_Queue is E921, also md_Rowing. layered_CRMQueue_4 further down is a
        /// separate member with no attribute, so it has no character in this enum.
        /// </summary>
        [Description(Text = '\uE921')]
        talrarel_Crm_Queue,
        [Description(Text = '\uE922')]
        talrarel_Package_Pickup,
        [Description(Text = '\uE923')]
        talrarel_Package_Delivery,
        [Description(Text = '\uE924')]
        talrarel_Top_Right_Login,
        [Description(Text = '\uE925')]
        talrarel_Save_And_Exit,
        [Description(Text = '\uE926')]
        talrarel_User_Logged_Out,
        /// <summary>
        /// talrarel_Assistant1 is E927, talrarel_Assistant3 is E929 and talrarel_Assistant2 is
        /// E92B, with the user login members between them. The digit in the name does not give the
        /// code-point order.
        /// </summary>
        [Description(Text = '\uE927')]
        talrarel_Assistant1,
        [Description(Text = '\uE928')]
        talrarel_User_Logged_In,
        [Description(Text = '\uE929')]
        talrarel_Assistant3,
        [Description(Text = '\uE92A')]
        talrarel_Logout_Continue_Landing_Screen,
        [Description(Text = '\uE92B')]
        talrarel_Assistant2,
        /// <summary>
        /// From talrarel_Logout_Continue_Guest at E92C to the end of the block, no md_ member uses
        /// the same code point.
        /// </summary>
        [Description(Text = '\uE92C')]
        talrarel_Logout_Continue_Guest,
        /// <summary>
        /// E92E is skipped, and talrarel_Small_Play follows at E92F.
        /// </summary>
        [Description(Text = '\uE92D')]
        talrarel_Loading_Busy_Dot,
        [Description(Text = '\uE92F')]
        talrarel_Small_Play,
        /// <summary>
        /// talrarel_Call_Automation is E930. layered_CallAutomation_3 further down is a different
        /// member with no attribute, so the two names share no character through this enum.
        /// </summary>
        [Description(Text = '\uE930')]
        talrarel_Call_Automation,
        [Description(Text = '\uE931')]
        talrarel_Meter_Dashboard,
        [Description(Text = '\uE932')]
        talrarel_Plug_Outline,
        [Description(Text = '\uE933')]
        talrarel_Sink_Wash_Outline,
        /// <summary>
        /// talrarel_Energy_Outline at E934 closes the second block as value 1817. Its 52 members
        /// cover E900 to E934, with only E92E skipped.
        /// </summary>
        [Description(Text = '\uE934')]
        talrarel_Energy_Outline,


        /// <summary>
        /// The layered_ members have no Description attribute, so this enum gives them no
        /// character, and reading the attribute for one of them finds nothing to read. Their values
        /// continue the count, from 1818 for layered_FollowUp_2 to 1846 for layered_EmailDraft_1.
        /// The numeric suffixes are part of the names as they stand.
        /// </summary>
        layered_FollowUp_2,
        layered_BullzEye_2,
        layered_Appointment_2,
        /// <summary>
        /// layered_Email_1, value 1821, has no character, unlike talrarel_Email (E90D) and md_Email
        /// (E0BE). The similar names are separate members with nothing linking them.
        /// </summary>
        layered_Email_1,
        layered_API_1,
        layered_SMS_2,
        layered_RENTCafeLogo_6,
        layered_Portal_2,
        layered_Mic_2,
        layered_MeterReader_2,
        layered_HeadPhone_3,
        layered_SisterCommunityLeads_3,
        layered_Chat_2,
        /// <summary>
        /// layered_VoiceMail_1 is value 1831 and has no link to md_Voicemail at E0D9.
        /// </summary>
        layered_VoiceMail_1,
        layered_ShowUnit_2,
        layered_Camera_1,
        layered_Play_2,
        /// <summary>
        /// layered_CRMQueue_4 is value 1835. Its only tie to talrarel_Crm_Queue is the similar
        /// name.
        /// </summary>
        layered_CRMQueue_4,
        layered_CallAutomation_3,
        layered_SearchUser_2,
        /// <summary>
        /// layered_Copy_1 is value 1838 and carries no attribute, while fa_Copy, md_Content_Copy
        /// and talrarel_Copy each carry one.
        /// </summary>
        layered_Copy_1,
        layered_Offline_2,
        layered_Dot_1,
        layered_Queue_3,
        /// <summary>
        /// layered_AddGuest_2 is value 1842. Like every layered_ member, it depends on its position
        /// for its value, so adding a member above it changes that value.
        /// </summary>
        layered_AddGuest_2,
        layered_AddActivity_2,
        layered_EmailReceived_2,
        layered_EmailSent_2,
        /// <summary>
        /// layered_EmailDraft_1 is the last member, value 1846. C# allows the trailing comma after
        /// it, so a new member can be appended below without editing this line. An appended member
        /// gets value 1847 and, like the rest of this run, has no character unless it is given an
        /// attribute.
        /// </summary>
        layered_EmailDraft_1,
        
    }
}
