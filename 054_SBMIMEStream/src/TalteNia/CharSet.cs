/*
 * Adds one element to a set of up to 65,536 members stored as bits across 1024 unsigned 64-bit
 * fields, Word0 through Word1023, with 64 members per field. Set splits the element into a field
 * index (element divided by 64) and a bit position (element modulo 64). It builds a one-bit mask
 * and ORs it into the selected field through a switch that has one case per field. Any value
 * outside 0 to 65535, negative ones included, reaches the default branch and throws
 * ArgumentOutOfRangeException before any field changes. CharSet is a struct, so Set changes only
 * the instance it is called on.
 */
using System;

namespace TalteNia
{
    internal partial struct CharSet
    {

		/// <summary>
		/// Marks aElement as a member by turning on its bit. Bits already set in any field stay
		/// set. Setting an element that is already present leaves the set unchanged, so repeated
		/// calls are harmless. The method returns nothing and reports whether the bit was already
		/// on. Because the struct is mutated in place, calling Set on a copy, such as a value
		/// returned from a property or a readonly field, changes only that copy and leaves the
		/// original unchanged.
		/// </summary>
		public void Set(int aElement)
		{
			// The low six bits of the element give the bit position inside its field, and 1UL
			// shifted left by that amount gives the mask. For example, element 10 gives 10 & 63 =
			// 10 and a mask of 1024. Element 65 gives 65 & 63 = 1 and a mask of 2. The & 63 limits
			// the shift count to 0..63, so each element maps to exactly one bit of a 64-bit word.
			ulong mask = (ulong)(1) << ((int)((uint)(aElement) & 63));
			// The element is reinterpreted as uint before dividing, so the division is unsigned
			// and negative inputs become very large. For example, -1 becomes 4294967295, and
			// dividing by 64 gives 67108863, which matches no case and falls to default. That
			// quotient is at most 67108863, so the cast back to int never wraps. For non-negative
			// input the quotient equals aElement >> 6.
			switch ((int)((ulong)(uint)(aElement) / (ulong)(64)))
			{
				// Word0 holds elements 0 through 63. Element 10 lands here with mask 1024, and
				// element 0 sets the lowest bit of the whole set.
				case (int)(0):
					// The mask is ORed in, not assigned, so the other 63 members sharing this word
					// are kept. Plain assignment here would erase them.
					Word0 |= mask;
					break;
				// Word1 holds elements 64 through 127. Element 65, the character code of 'A',
				// lands here: 65 / 64 = 1 and 65 & 63 = 1, giving mask 2.
				case (int)(1):
					Word1 |= mask;
					break;
				// Word2 holds elements 128 through 191. Element 191 gives 191 / 64 = 2 and 191 &
				// 63 = 63, so it sets the top bit, mask 0x8000000000000000.
				case (int)(2):
					Word2 |= mask;
					break;
				// Word3 holds elements 192 through 255. Element 255 is the last one that fits in a
				// single byte and sets bit 63 of this word.
				case (int)(3):
					Word3 |= mask;
					break;
				// Word4 starts at element 256, the first value that needs more than eight bits.
				// 256 / 64 = 4 exactly, and 256 & 63 = 0, so it sets bit 0.
				case (int)(4):
					Word4 |= mask;
					break;
				case (int)(5):
					Word5 |= mask;
					break;
				case (int)(6):
					Word6 |= mask;
					break;
				case (int)(7):
					Word7 |= mask;
					break;
				case (int)(8):
					Word8 |= mask;
					break;
				// Word9 holds elements 576 through 639. Element 600 gives 600 / 64 = 9 with
				// remainder 24, so the mask is 1 << 24 = 16777216.
				case (int)(9):
					Word9 |= mask;
					break;
				case (int)(10):
					Word10 |= mask;
					break;
				case (int)(11):
					Word11 |= mask;
					break;
				case (int)(12):
					Word12 |= mask;
					break;
				case (int)(13):
					Word13 |= mask;
					break;
				case (int)(14):
					Word14 |= mask;
					break;
				// Word15 holds elements 960 through 1023. Together, Word0 through Word15 cover the
				// first 1024 elements.
				case (int)(15):
					Word15 |= mask;
					break;
				// Word16 begins at element 1024. Each group of 16 words covers another 1024
				// consecutive elements.
				case (int)(16):
					Word16 |= mask;
					break;
				case (int)(17):
					Word17 |= mask;
					break;
				case (int)(18):
					Word18 |= mask;
					break;
				case (int)(19):
					Word19 |= mask;
					break;
				case (int)(20):
					Word20 |= mask;
					break;
				case (int)(21):
					Word21 |= mask;
					break;
				case (int)(22):
					Word22 |= mask;
					break;
				case (int)(23):
					Word23 |= mask;
					break;
				case (int)(24):
					Word24 |= mask;
					break;
				case (int)(25):
					Word25 |= mask;
					break;
				case (int)(26):
					Word26 |= mask;
					break;
				case (int)(27):
					Word27 |= mask;
					break;
				case (int)(28):
					Word28 |= mask;
					break;
				case (int)(29):
					Word29 |= mask;
					break;
				case (int)(30):
					Word30 |= mask;
					break;
				// Word31 holds elements 1984 through 2047, ending the first 2048 elements.
				case (int)(31):
					Word31 |= mask;
					break;
				// Word32 begins at element 2048, because 32 × 64 = 2048.
				case (int)(32):
					Word32 |= mask;
					break;
				case (int)(33):
					Word33 |= mask;
					break;
				case (int)(34):
					Word34 |= mask;
					break;
				case (int)(35):
					Word35 |= mask;
					break;
				case (int)(36):
					Word36 |= mask;
					break;
				case (int)(37):
					Word37 |= mask;
					break;
				case (int)(38):
					Word38 |= mask;
					break;
				case (int)(39):
					Word39 |= mask;
					break;
				case (int)(40):
					Word40 |= mask;
					break;
				case (int)(41):
					Word41 |= mask;
					break;
				case (int)(42):
					Word42 |= mask;
					break;
				case (int)(43):
					Word43 |= mask;
					break;
				case (int)(44):
					Word44 |= mask;
					break;
				case (int)(45):
					Word45 |= mask;
					break;
				case (int)(46):
					Word46 |= mask;
					break;
				case (int)(47):
					Word47 |= mask;
					break;
				case (int)(48):
					Word48 |= mask;
					break;
				case (int)(49):
					Word49 |= mask;
					break;
				case (int)(50):
					Word50 |= mask;
					break;
				case (int)(51):
					Word51 |= mask;
					break;
				case (int)(52):
					Word52 |= mask;
					break;
				case (int)(53):
					Word53 |= mask;
					break;
				case (int)(54):
					Word54 |= mask;
					break;
				case (int)(55):
					Word55 |= mask;
					break;
				case (int)(56):
					Word56 |= mask;
					break;
				case (int)(57):
					Word57 |= mask;
					break;
				case (int)(58):
					Word58 |= mask;
					break;
				case (int)(59):
					Word59 |= mask;
					break;
				case (int)(60):
					Word60 |= mask;
					break;
				case (int)(61):
					Word61 |= mask;
					break;
				case (int)(62):
					Word62 |= mask;
					break;
				// Word63 holds elements 4032 through 4095. Element 4095 sets its top bit.
				case (int)(63):
					Word63 |= mask;
					break;
				// Word64 begins at element 4096, because 64 × 64 = 4096. From here the word index
				// needs more than six bits.
				case (int)(64):
					Word64 |= mask;
					break;
				case (int)(65):
					Word65 |= mask;
					break;
				case (int)(66):
					Word66 |= mask;
					break;
				case (int)(67):
					Word67 |= mask;
					break;
				case (int)(68):
					Word68 |= mask;
					break;
				case (int)(69):
					Word69 |= mask;
					break;
				case (int)(70):
					Word70 |= mask;
					break;
				case (int)(71):
					Word71 |= mask;
					break;
				case (int)(72):
					Word72 |= mask;
					break;
				case (int)(73):
					Word73 |= mask;
					break;
				case (int)(74):
					Word74 |= mask;
					break;
				case (int)(75):
					Word75 |= mask;
					break;
				case (int)(76):
					Word76 |= mask;
					break;
				case (int)(77):
					Word77 |= mask;
					break;
				case (int)(78):
					Word78 |= mask;
					break;
				case (int)(79):
					Word79 |= mask;
					break;
				case (int)(80):
					Word80 |= mask;
					break;
				case (int)(81):
					Word81 |= mask;
					break;
				case (int)(82):
					Word82 |= mask;
					break;
				case (int)(83):
					Word83 |= mask;
					break;
				case (int)(84):
					Word84 |= mask;
					break;
				case (int)(85):
					Word85 |= mask;
					break;
				case (int)(86):
					Word86 |= mask;
					break;
				case (int)(87):
					Word87 |= mask;
					break;
				case (int)(88):
					Word88 |= mask;
					break;
				case (int)(89):
					Word89 |= mask;
					break;
				case (int)(90):
					Word90 |= mask;
					break;
				case (int)(91):
					Word91 |= mask;
					break;
				case (int)(92):
					Word92 |= mask;
					break;
				case (int)(93):
					Word93 |= mask;
					break;
				case (int)(94):
					Word94 |= mask;
					break;
				case (int)(95):
					Word95 |= mask;
					break;
				case (int)(96):
					Word96 |= mask;
					break;
				case (int)(97):
					Word97 |= mask;
					break;
				case (int)(98):
					Word98 |= mask;
					break;
				case (int)(99):
					Word99 |= mask;
					break;
				// Word100 holds elements 6400 through 6463. Element 6450 gives remainder 50, so
				// the mask is 1 << 50 = 1125899906842624.
				case (int)(100):
					Word100 |= mask;
					break;
				case (int)(101):
					Word101 |= mask;
					break;
				case (int)(102):
					Word102 |= mask;
					break;
				case (int)(103):
					Word103 |= mask;
					break;
				case (int)(104):
					Word104 |= mask;
					break;
				case (int)(105):
					Word105 |= mask;
					break;
				case (int)(106):
					Word106 |= mask;
					break;
				case (int)(107):
					Word107 |= mask;
					break;
				case (int)(108):
					Word108 |= mask;
					break;
				case (int)(109):
					Word109 |= mask;
					break;
				case (int)(110):
					Word110 |= mask;
					break;
				case (int)(111):
					Word111 |= mask;
					break;
				case (int)(112):
					Word112 |= mask;
					break;
				case (int)(113):
					Word113 |= mask;
					break;
				case (int)(114):
					Word114 |= mask;
					break;
				case (int)(115):
					Word115 |= mask;
					break;
				case (int)(116):
					Word116 |= mask;
					break;
				case (int)(117):
					Word117 |= mask;
					break;
				case (int)(118):
					Word118 |= mask;
					break;
				case (int)(119):
					Word119 |= mask;
					break;
				case (int)(120):
					Word120 |= mask;
					break;
				case (int)(121):
					Word121 |= mask;
					break;
				case (int)(122):
					Word122 |= mask;
					break;
				case (int)(123):
					Word123 |= mask;
					break;
				case (int)(124):
					Word124 |= mask;
					break;
				case (int)(125):
					Word125 |= mask;
					break;
				case (int)(126):
					Word126 |= mask;
					break;
				// Word127 holds elements 8128 through 8191, closing the first 8192 elements.
				case (int)(127):
					Word127 |= mask;
					break;
				// Word128 begins at element 8192, because 128 × 64 = 8192.
				case (int)(128):
					Word128 |= mask;
					break;
				case (int)(129):
					Word129 |= mask;
					break;
				case (int)(130):
					Word130 |= mask;
					break;
				case (int)(131):
					Word131 |= mask;
					break;
				case (int)(132):
					Word132 |= mask;
					break;
				case (int)(133):
					Word133 |= mask;
					break;
				case (int)(134):
					Word134 |= mask;
					break;
				case (int)(135):
					Word135 |= mask;
					break;
				case (int)(136):
					Word136 |= mask;
					break;
				case (int)(137):
					Word137 |= mask;
					break;
				case (int)(138):
					Word138 |= mask;
					break;
				case (int)(139):
					Word139 |= mask;
					break;
				case (int)(140):
					Word140 |= mask;
					break;
				case (int)(141):
					Word141 |= mask;
					break;
				case (int)(142):
					Word142 |= mask;
					break;
				case (int)(143):
					Word143 |= mask;
					break;
				case (int)(144):
					Word144 |= mask;
					break;
				case (int)(145):
					Word145 |= mask;
					break;
				case (int)(146):
					Word146 |= mask;
					break;
				case (int)(147):
					Word147 |= mask;
					break;
				case (int)(148):
					Word148 |= mask;
					break;
				case (int)(149):
					Word149 |= mask;
					break;
				case (int)(150):
					Word150 |= mask;
					break;
				case (int)(151):
					Word151 |= mask;
					break;
				case (int)(152):
					Word152 |= mask;
					break;
				case (int)(153):
					Word153 |= mask;
					break;
				case (int)(154):
					Word154 |= mask;
					break;
				case (int)(155):
					Word155 |= mask;
					break;
				case (int)(156):
					Word156 |= mask;
					break;
				case (int)(157):
					Word157 |= mask;
					break;
				case (int)(158):
					Word158 |= mask;
					break;
				case (int)(159):
					Word159 |= mask;
					break;
				case (int)(160):
					Word160 |= mask;
					break;
				case (int)(161):
					Word161 |= mask;
					break;
				case (int)(162):
					Word162 |= mask;
					break;
				case (int)(163):
					Word163 |= mask;
					break;
				case (int)(164):
					Word164 |= mask;
					break;
				case (int)(165):
					Word165 |= mask;
					break;
				case (int)(166):
					Word166 |= mask;
					break;
				case (int)(167):
					Word167 |= mask;
					break;
				case (int)(168):
					Word168 |= mask;
					break;
				case (int)(169):
					Word169 |= mask;
					break;
				case (int)(170):
					Word170 |= mask;
					break;
				case (int)(171):
					Word171 |= mask;
					break;
				case (int)(172):
					Word172 |= mask;
					break;
				case (int)(173):
					Word173 |= mask;
					break;
				case (int)(174):
					Word174 |= mask;
					break;
				case (int)(175):
					Word175 |= mask;
					break;
				case (int)(176):
					Word176 |= mask;
					break;
				case (int)(177):
					Word177 |= mask;
					break;
				case (int)(178):
					Word178 |= mask;
					break;
				case (int)(179):
					Word179 |= mask;
					break;
				case (int)(180):
					Word180 |= mask;
					break;
				case (int)(181):
					Word181 |= mask;
					break;
				case (int)(182):
					Word182 |= mask;
					break;
				case (int)(183):
					Word183 |= mask;
					break;
				case (int)(184):
					Word184 |= mask;
					break;
				case (int)(185):
					Word185 |= mask;
					break;
				case (int)(186):
					Word186 |= mask;
					break;
				case (int)(187):
					Word187 |= mask;
					break;
				case (int)(188):
					Word188 |= mask;
					break;
				case (int)(189):
					Word189 |= mask;
					break;
				case (int)(190):
					Word190 |= mask;
					break;
				case (int)(191):
					Word191 |= mask;
					break;
				case (int)(192):
					Word192 |= mask;
					break;
				case (int)(193):
					Word193 |= mask;
					break;
				case (int)(194):
					Word194 |= mask;
					break;
				case (int)(195):
					Word195 |= mask;
					break;
				case (int)(196):
					Word196 |= mask;
					break;
				case (int)(197):
					Word197 |= mask;
					break;
				case (int)(198):
					Word198 |= mask;
					break;
				case (int)(199):
					Word199 |= mask;
					break;
				// Word200 holds elements 12800 through 12863. Element 12863 gives 12863 & 63 = 63.
				case (int)(200):
					Word200 |= mask;
					break;
				case (int)(201):
					Word201 |= mask;
					break;
				case (int)(202):
					Word202 |= mask;
					break;
				case (int)(203):
					Word203 |= mask;
					break;
				case (int)(204):
					Word204 |= mask;
					break;
				case (int)(205):
					Word205 |= mask;
					break;
				case (int)(206):
					Word206 |= mask;
					break;
				case (int)(207):
					Word207 |= mask;
					break;
				case (int)(208):
					Word208 |= mask;
					break;
				case (int)(209):
					Word209 |= mask;
					break;
				case (int)(210):
					Word210 |= mask;
					break;
				case (int)(211):
					Word211 |= mask;
					break;
				case (int)(212):
					Word212 |= mask;
					break;
				case (int)(213):
					Word213 |= mask;
					break;
				case (int)(214):
					Word214 |= mask;
					break;
				case (int)(215):
					Word215 |= mask;
					break;
				case (int)(216):
					Word216 |= mask;
					break;
				case (int)(217):
					Word217 |= mask;
					break;
				case (int)(218):
					Word218 |= mask;
					break;
				case (int)(219):
					Word219 |= mask;
					break;
				case (int)(220):
					Word220 |= mask;
					break;
				case (int)(221):
					Word221 |= mask;
					break;
				case (int)(222):
					Word222 |= mask;
					break;
				case (int)(223):
					Word223 |= mask;
					break;
				case (int)(224):
					Word224 |= mask;
					break;
				case (int)(225):
					Word225 |= mask;
					break;
				case (int)(226):
					Word226 |= mask;
					break;
				case (int)(227):
					Word227 |= mask;
					break;
				case (int)(228):
					Word228 |= mask;
					break;
				case (int)(229):
					Word229 |= mask;
					break;
				case (int)(230):
					Word230 |= mask;
					break;
				case (int)(231):
					Word231 |= mask;
					break;
				case (int)(232):
					Word232 |= mask;
					break;
				case (int)(233):
					Word233 |= mask;
					break;
				case (int)(234):
					Word234 |= mask;
					break;
				case (int)(235):
					Word235 |= mask;
					break;
				case (int)(236):
					Word236 |= mask;
					break;
				case (int)(237):
					Word237 |= mask;
					break;
				case (int)(238):
					Word238 |= mask;
					break;
				case (int)(239):
					Word239 |= mask;
					break;
				case (int)(240):
					Word240 |= mask;
					break;
				case (int)(241):
					Word241 |= mask;
					break;
				case (int)(242):
					Word242 |= mask;
					break;
				case (int)(243):
					Word243 |= mask;
					break;
				case (int)(244):
					Word244 |= mask;
					break;
				case (int)(245):
					Word245 |= mask;
					break;
				case (int)(246):
					Word246 |= mask;
					break;
				case (int)(247):
					Word247 |= mask;
					break;
				case (int)(248):
					Word248 |= mask;
					break;
				case (int)(249):
					Word249 |= mask;
					break;
				case (int)(250):
					Word250 |= mask;
					break;
				case (int)(251):
					Word251 |= mask;
					break;
				case (int)(252):
					Word252 |= mask;
					break;
				case (int)(253):
					Word253 |= mask;
					break;
				case (int)(254):
					Word254 |= mask;
					break;
				// Word255 holds elements 16320 through 16383, the last word of the first quarter
				// of the range.
				case (int)(255):
					Word255 |= mask;
					break;
				// Word256 begins at element 16384, exactly one quarter of 65536.
				case (int)(256):
					Word256 |= mask;
					break;
				case (int)(257):
					Word257 |= mask;
					break;
				case (int)(258):
					Word258 |= mask;
					break;
				case (int)(259):
					Word259 |= mask;
					break;
				case (int)(260):
					Word260 |= mask;
					break;
				case (int)(261):
					Word261 |= mask;
					break;
				case (int)(262):
					Word262 |= mask;
					break;
				case (int)(263):
					Word263 |= mask;
					break;
				case (int)(264):
					Word264 |= mask;
					break;
				case (int)(265):
					Word265 |= mask;
					break;
				case (int)(266):
					Word266 |= mask;
					break;
				case (int)(267):
					Word267 |= mask;
					break;
				case (int)(268):
					Word268 |= mask;
					break;
				case (int)(269):
					Word269 |= mask;
					break;
				case (int)(270):
					Word270 |= mask;
					break;
				case (int)(271):
					Word271 |= mask;
					break;
				case (int)(272):
					Word272 |= mask;
					break;
				case (int)(273):
					Word273 |= mask;
					break;
				case (int)(274):
					Word274 |= mask;
					break;
				case (int)(275):
					Word275 |= mask;
					break;
				case (int)(276):
					Word276 |= mask;
					break;
				case (int)(277):
					Word277 |= mask;
					break;
				case (int)(278):
					Word278 |= mask;
					break;
				case (int)(279):
					Word279 |= mask;
					break;
				case (int)(280):
					Word280 |= mask;
					break;
				case (int)(281):
					Word281 |= mask;
					break;
				case (int)(282):
					Word282 |= mask;
					break;
				case (int)(283):
					Word283 |= mask;
					break;
				case (int)(284):
					Word284 |= mask;
					break;
				case (int)(285):
					Word285 |= mask;
					break;
				case (int)(286):
					Word286 |= mask;
					break;
				case (int)(287):
					Word287 |= mask;
					break;
				case (int)(288):
					Word288 |= mask;
					break;
				case (int)(289):
					Word289 |= mask;
					break;
				case (int)(290):
					Word290 |= mask;
					break;
				case (int)(291):
					Word291 |= mask;
					break;
				case (int)(292):
					Word292 |= mask;
					break;
				case (int)(293):
					Word293 |= mask;
					break;
				case (int)(294):
					Word294 |= mask;
					break;
				case (int)(295):
					Word295 |= mask;
					break;
				case (int)(296):
					Word296 |= mask;
					break;
				case (int)(297):
					Word297 |= mask;
					break;
				case (int)(298):
					Word298 |= mask;
					break;
				case (int)(299):
					Word299 |= mask;
					break;
				// Word300 holds elements 19200 through 19263. Element 19263 sets bit 63 and
				// element 19200 sets bit 0.
				case (int)(300):
					Word300 |= mask;
					break;
				case (int)(301):
					Word301 |= mask;
					break;
				case (int)(302):
					Word302 |= mask;
					break;
				case (int)(303):
					Word303 |= mask;
					break;
				case (int)(304):
					Word304 |= mask;
					break;
				case (int)(305):
					Word305 |= mask;
					break;
				case (int)(306):
					Word306 |= mask;
					break;
				case (int)(307):
					Word307 |= mask;
					break;
				case (int)(308):
					Word308 |= mask;
					break;
				case (int)(309):
					Word309 |= mask;
					break;
				case (int)(310):
					Word310 |= mask;
					break;
				case (int)(311):
					Word311 |= mask;
					break;
				case (int)(312):
					Word312 |= mask;
					break;
				case (int)(313):
					Word313 |= mask;
					break;
				case (int)(314):
					Word314 |= mask;
					break;
				case (int)(315):
					Word315 |= mask;
					break;
				case (int)(316):
					Word316 |= mask;
					break;
				case (int)(317):
					Word317 |= mask;
					break;
				case (int)(318):
					Word318 |= mask;
					break;
				case (int)(319):
					Word319 |= mask;
					break;
				case (int)(320):
					Word320 |= mask;
					break;
				case (int)(321):
					Word321 |= mask;
					break;
				case (int)(322):
					Word322 |= mask;
					break;
				case (int)(323):
					Word323 |= mask;
					break;
				case (int)(324):
					Word324 |= mask;
					break;
				case (int)(325):
					Word325 |= mask;
					break;
				case (int)(326):
					Word326 |= mask;
					break;
				case (int)(327):
					Word327 |= mask;
					break;
				case (int)(328):
					Word328 |= mask;
					break;
				case (int)(329):
					Word329 |= mask;
					break;
				case (int)(330):
					Word330 |= mask;
					break;
				case (int)(331):
					Word331 |= mask;
					break;
				case (int)(332):
					Word332 |= mask;
					break;
				case (int)(333):
					Word333 |= mask;
					break;
				case (int)(334):
					Word334 |= mask;
					break;
				case (int)(335):
					Word335 |= mask;
					break;
				case (int)(336):
					Word336 |= mask;
					break;
				case (int)(337):
					Word337 |= mask;
					break;
				case (int)(338):
					Word338 |= mask;
					break;
				case (int)(339):
					Word339 |= mask;
					break;
				case (int)(340):
					Word340 |= mask;
					break;
				case (int)(341):
					Word341 |= mask;
					break;
				case (int)(342):
					Word342 |= mask;
					break;
				case (int)(343):
					Word343 |= mask;
					break;
				case (int)(344):
					Word344 |= mask;
					break;
				case (int)(345):
					Word345 |= mask;
					break;
				case (int)(346):
					Word346 |= mask;
					break;
				case (int)(347):
					Word347 |= mask;
					break;
				case (int)(348):
					Word348 |= mask;
					break;
				case (int)(349):
					Word349 |= mask;
					break;
				case (int)(350):
					Word350 |= mask;
					break;
				case (int)(351):
					Word351 |= mask;
					break;
				case (int)(352):
					Word352 |= mask;
					break;
				case (int)(353):
					Word353 |= mask;
					break;
				case (int)(354):
					Word354 |= mask;
					break;
				case (int)(355):
					Word355 |= mask;
					break;
				case (int)(356):
					Word356 |= mask;
					break;
				case (int)(357):
					Word357 |= mask;
					break;
				case (int)(358):
					Word358 |= mask;
					break;
				case (int)(359):
					Word359 |= mask;
					break;
				case (int)(360):
					Word360 |= mask;
					break;
				case (int)(361):
					Word361 |= mask;
					break;
				case (int)(362):
					Word362 |= mask;
					break;
				case (int)(363):
					Word363 |= mask;
					break;
				case (int)(364):
					Word364 |= mask;
					break;
				case (int)(365):
					Word365 |= mask;
					break;
				case (int)(366):
					Word366 |= mask;
					break;
				case (int)(367):
					Word367 |= mask;
					break;
				case (int)(368):
					Word368 |= mask;
					break;
				case (int)(369):
					Word369 |= mask;
					break;
				case (int)(370):
					Word370 |= mask;
					break;
				case (int)(371):
					Word371 |= mask;
					break;
				case (int)(372):
					Word372 |= mask;
					break;
				case (int)(373):
					Word373 |= mask;
					break;
				case (int)(374):
					Word374 |= mask;
					break;
				case (int)(375):
					Word375 |= mask;
					break;
				case (int)(376):
					Word376 |= mask;
					break;
				case (int)(377):
					Word377 |= mask;
					break;
				case (int)(378):
					Word378 |= mask;
					break;
				case (int)(379):
					Word379 |= mask;
					break;
				case (int)(380):
					Word380 |= mask;
					break;
				case (int)(381):
					Word381 |= mask;
					break;
				case (int)(382):
					Word382 |= mask;
					break;
				// Word383 holds elements 24512 through 24575.
				case (int)(383):
					Word383 |= mask;
					break;
				case (int)(384):
					Word384 |= mask;
					break;
				case (int)(385):
					Word385 |= mask;
					break;
				case (int)(386):
					Word386 |= mask;
					break;
				case (int)(387):
					Word387 |= mask;
					break;
				case (int)(388):
					Word388 |= mask;
					break;
				case (int)(389):
					Word389 |= mask;
					break;
				case (int)(390):
					Word390 |= mask;
					break;
				case (int)(391):
					Word391 |= mask;
					break;
				case (int)(392):
					Word392 |= mask;
					break;
				case (int)(393):
					Word393 |= mask;
					break;
				case (int)(394):
					Word394 |= mask;
					break;
				case (int)(395):
					Word395 |= mask;
					break;
				case (int)(396):
					Word396 |= mask;
					break;
				case (int)(397):
					Word397 |= mask;
					break;
				case (int)(398):
					Word398 |= mask;
					break;
				case (int)(399):
					Word399 |= mask;
					break;
				// Word400 begins at element 25600, because 400 × 64 = 25600.
				case (int)(400):
					Word400 |= mask;
					break;
				case (int)(401):
					Word401 |= mask;
					break;
				case (int)(402):
					Word402 |= mask;
					break;
				case (int)(403):
					Word403 |= mask;
					break;
				case (int)(404):
					Word404 |= mask;
					break;
				case (int)(405):
					Word405 |= mask;
					break;
				case (int)(406):
					Word406 |= mask;
					break;
				case (int)(407):
					Word407 |= mask;
					break;
				case (int)(408):
					Word408 |= mask;
					break;
				case (int)(409):
					Word409 |= mask;
					break;
				case (int)(410):
					Word410 |= mask;
					break;
				case (int)(411):
					Word411 |= mask;
					break;
				case (int)(412):
					Word412 |= mask;
					break;
				case (int)(413):
					Word413 |= mask;
					break;
				case (int)(414):
					Word414 |= mask;
					break;
				case (int)(415):
					Word415 |= mask;
					break;
				case (int)(416):
					Word416 |= mask;
					break;
				case (int)(417):
					Word417 |= mask;
					break;
				case (int)(418):
					Word418 |= mask;
					break;
				case (int)(419):
					Word419 |= mask;
					break;
				case (int)(420):
					Word420 |= mask;
					break;
				case (int)(421):
					Word421 |= mask;
					break;
				case (int)(422):
					Word422 |= mask;
					break;
				case (int)(423):
					Word423 |= mask;
					break;
				case (int)(424):
					Word424 |= mask;
					break;
				case (int)(425):
					Word425 |= mask;
					break;
				case (int)(426):
					Word426 |= mask;
					break;
				case (int)(427):
					Word427 |= mask;
					break;
				case (int)(428):
					Word428 |= mask;
					break;
				case (int)(429):
					Word429 |= mask;
					break;
				case (int)(430):
					Word430 |= mask;
					break;
				case (int)(431):
					Word431 |= mask;
					break;
				case (int)(432):
					Word432 |= mask;
					break;
				case (int)(433):
					Word433 |= mask;
					break;
				case (int)(434):
					Word434 |= mask;
					break;
				case (int)(435):
					Word435 |= mask;
					break;
				case (int)(436):
					Word436 |= mask;
					break;
				case (int)(437):
					Word437 |= mask;
					break;
				case (int)(438):
					Word438 |= mask;
					break;
				case (int)(439):
					Word439 |= mask;
					break;
				case (int)(440):
					Word440 |= mask;
					break;
				case (int)(441):
					Word441 |= mask;
					break;
				case (int)(442):
					Word442 |= mask;
					break;
				case (int)(443):
					Word443 |= mask;
					break;
				case (int)(444):
					Word444 |= mask;
					break;
				case (int)(445):
					Word445 |= mask;
					break;
				case (int)(446):
					Word446 |= mask;
					break;
				case (int)(447):
					Word447 |= mask;
					break;
				case (int)(448):
					Word448 |= mask;
					break;
				case (int)(449):
					Word449 |= mask;
					break;
				case (int)(450):
					Word450 |= mask;
					break;
				case (int)(451):
					Word451 |= mask;
					break;
				case (int)(452):
					Word452 |= mask;
					break;
				case (int)(453):
					Word453 |= mask;
					break;
				case (int)(454):
					Word454 |= mask;
					break;
				case (int)(455):
					Word455 |= mask;
					break;
				case (int)(456):
					Word456 |= mask;
					break;
				case (int)(457):
					Word457 |= mask;
					break;
				case (int)(458):
					Word458 |= mask;
					break;
				case (int)(459):
					Word459 |= mask;
					break;
				case (int)(460):
					Word460 |= mask;
					break;
				case (int)(461):
					Word461 |= mask;
					break;
				case (int)(462):
					Word462 |= mask;
					break;
				case (int)(463):
					Word463 |= mask;
					break;
				case (int)(464):
					Word464 |= mask;
					break;
				case (int)(465):
					Word465 |= mask;
					break;
				case (int)(466):
					Word466 |= mask;
					break;
				case (int)(467):
					Word467 |= mask;
					break;
				case (int)(468):
					Word468 |= mask;
					break;
				case (int)(469):
					Word469 |= mask;
					break;
				case (int)(470):
					Word470 |= mask;
					break;
				case (int)(471):
					Word471 |= mask;
					break;
				case (int)(472):
					Word472 |= mask;
					break;
				case (int)(473):
					Word473 |= mask;
					break;
				case (int)(474):
					Word474 |= mask;
					break;
				case (int)(475):
					Word475 |= mask;
					break;
				case (int)(476):
					Word476 |= mask;
					break;
				case (int)(477):
					Word477 |= mask;
					break;
				case (int)(478):
					Word478 |= mask;
					break;
				case (int)(479):
					Word479 |= mask;
					break;
				case (int)(480):
					Word480 |= mask;
					break;
				case (int)(481):
					Word481 |= mask;
					break;
				case (int)(482):
					Word482 |= mask;
					break;
				case (int)(483):
					Word483 |= mask;
					break;
				case (int)(484):
					Word484 |= mask;
					break;
				case (int)(485):
					Word485 |= mask;
					break;
				case (int)(486):
					Word486 |= mask;
					break;
				case (int)(487):
					Word487 |= mask;
					break;
				case (int)(488):
					Word488 |= mask;
					break;
				case (int)(489):
					Word489 |= mask;
					break;
				case (int)(490):
					Word490 |= mask;
					break;
				case (int)(491):
					Word491 |= mask;
					break;
				case (int)(492):
					Word492 |= mask;
					break;
				case (int)(493):
					Word493 |= mask;
					break;
				case (int)(494):
					Word494 |= mask;
					break;
				case (int)(495):
					Word495 |= mask;
					break;
				case (int)(496):
					Word496 |= mask;
					break;
				case (int)(497):
					Word497 |= mask;
					break;
				case (int)(498):
					Word498 |= mask;
					break;
				case (int)(499):
					Word499 |= mask;
					break;
				// Word500 holds elements 32000 through 32063. Element 32010 gives remainder 10, so
				// the mask is 1024.
				case (int)(500):
					Word500 |= mask;
					break;
				case (int)(501):
					Word501 |= mask;
					break;
				case (int)(502):
					Word502 |= mask;
					break;
				case (int)(503):
					Word503 |= mask;
					break;
				case (int)(504):
					Word504 |= mask;
					break;
				case (int)(505):
					Word505 |= mask;
					break;
				case (int)(506):
					Word506 |= mask;
					break;
				case (int)(507):
					Word507 |= mask;
					break;
				case (int)(508):
					Word508 |= mask;
					break;
				case (int)(509):
					Word509 |= mask;
					break;
				case (int)(510):
					Word510 |= mask;
					break;
				// Word511 holds elements 32704 through 32767. 32767 is short.MaxValue, so this is
				// the last word a non-negative short can reach.
				case (int)(511):
					Word511 |= mask;
					break;
				// Word512 begins at element 32768, exactly half of 65536. 32768 / 64 = 512 with no
				// remainder.
				case (int)(512):
					Word512 |= mask;
					break;
				case (int)(513):
					Word513 |= mask;
					break;
				case (int)(514):
					Word514 |= mask;
					break;
				case (int)(515):
					Word515 |= mask;
					break;
				case (int)(516):
					Word516 |= mask;
					break;
				case (int)(517):
					Word517 |= mask;
					break;
				case (int)(518):
					Word518 |= mask;
					break;
				case (int)(519):
					Word519 |= mask;
					break;
				case (int)(520):
					Word520 |= mask;
					break;
				case (int)(521):
					Word521 |= mask;
					break;
				case (int)(522):
					Word522 |= mask;
					break;
				case (int)(523):
					Word523 |= mask;
					break;
				case (int)(524):
					Word524 |= mask;
					break;
				case (int)(525):
					Word525 |= mask;
					break;
				case (int)(526):
					Word526 |= mask;
					break;
				case (int)(527):
					Word527 |= mask;
					break;
				case (int)(528):
					Word528 |= mask;
					break;
				case (int)(529):
					Word529 |= mask;
					break;
				case (int)(530):
					Word530 |= mask;
					break;
				case (int)(531):
					Word531 |= mask;
					break;
				case (int)(532):
					Word532 |= mask;
					break;
				case (int)(533):
					Word533 |= mask;
					break;
				case (int)(534):
					Word534 |= mask;
					break;
				case (int)(535):
					Word535 |= mask;
					break;
				case (int)(536):
					Word536 |= mask;
					break;
				case (int)(537):
					Word537 |= mask;
					break;
				case (int)(538):
					Word538 |= mask;
					break;
				case (int)(539):
					Word539 |= mask;
					break;
				case (int)(540):
					Word540 |= mask;
					break;
				case (int)(541):
					Word541 |= mask;
					break;
				case (int)(542):
					Word542 |= mask;
					break;
				case (int)(543):
					Word543 |= mask;
					break;
				case (int)(544):
					Word544 |= mask;
					break;
				case (int)(545):
					Word545 |= mask;
					break;
				case (int)(546):
					Word546 |= mask;
					break;
				case (int)(547):
					Word547 |= mask;
					break;
				case (int)(548):
					Word548 |= mask;
					break;
				case (int)(549):
					Word549 |= mask;
					break;
				case (int)(550):
					Word550 |= mask;
					break;
				case (int)(551):
					Word551 |= mask;
					break;
				case (int)(552):
					Word552 |= mask;
					break;
				case (int)(553):
					Word553 |= mask;
					break;
				case (int)(554):
					Word554 |= mask;
					break;
				case (int)(555):
					Word555 |= mask;
					break;
				case (int)(556):
					Word556 |= mask;
					break;
				case (int)(557):
					Word557 |= mask;
					break;
				case (int)(558):
					Word558 |= mask;
					break;
				case (int)(559):
					Word559 |= mask;
					break;
				case (int)(560):
					Word560 |= mask;
					break;
				case (int)(561):
					Word561 |= mask;
					break;
				case (int)(562):
					Word562 |= mask;
					break;
				case (int)(563):
					Word563 |= mask;
					break;
				case (int)(564):
					Word564 |= mask;
					break;
				case (int)(565):
					Word565 |= mask;
					break;
				case (int)(566):
					Word566 |= mask;
					break;
				case (int)(567):
					Word567 |= mask;
					break;
				case (int)(568):
					Word568 |= mask;
					break;
				case (int)(569):
					Word569 |= mask;
					break;
				case (int)(570):
					Word570 |= mask;
					break;
				case (int)(571):
					Word571 |= mask;
					break;
				case (int)(572):
					Word572 |= mask;
					break;
				case (int)(573):
					Word573 |= mask;
					break;
				case (int)(574):
					Word574 |= mask;
					break;
				case (int)(575):
					Word575 |= mask;
					break;
				case (int)(576):
					Word576 |= mask;
					break;
				case (int)(577):
					Word577 |= mask;
					break;
				case (int)(578):
					Word578 |= mask;
					break;
				case (int)(579):
					Word579 |= mask;
					break;
				case (int)(580):
					Word580 |= mask;
					break;
				case (int)(581):
					Word581 |= mask;
					break;
				case (int)(582):
					Word582 |= mask;
					break;
				case (int)(583):
					Word583 |= mask;
					break;
				case (int)(584):
					Word584 |= mask;
					break;
				case (int)(585):
					Word585 |= mask;
					break;
				case (int)(586):
					Word586 |= mask;
					break;
				case (int)(587):
					Word587 |= mask;
					break;
				case (int)(588):
					Word588 |= mask;
					break;
				case (int)(589):
					Word589 |= mask;
					break;
				case (int)(590):
					Word590 |= mask;
					break;
				case (int)(591):
					Word591 |= mask;
					break;
				case (int)(592):
					Word592 |= mask;
					break;
				case (int)(593):
					Word593 |= mask;
					break;
				case (int)(594):
					Word594 |= mask;
					break;
				case (int)(595):
					Word595 |= mask;
					break;
				case (int)(596):
					Word596 |= mask;
					break;
				case (int)(597):
					Word597 |= mask;
					break;
				case (int)(598):
					Word598 |= mask;
					break;
				case (int)(599):
					Word599 |= mask;
					break;
				// Word600 holds elements 38400 through 38463.
				case (int)(600):
					Word600 |= mask;
					break;
				case (int)(601):
					Word601 |= mask;
					break;
				case (int)(602):
					Word602 |= mask;
					break;
				case (int)(603):
					Word603 |= mask;
					break;
				case (int)(604):
					Word604 |= mask;
					break;
				case (int)(605):
					Word605 |= mask;
					break;
				case (int)(606):
					Word606 |= mask;
					break;
				case (int)(607):
					Word607 |= mask;
					break;
				case (int)(608):
					Word608 |= mask;
					break;
				case (int)(609):
					Word609 |= mask;
					break;
				case (int)(610):
					Word610 |= mask;
					break;
				case (int)(611):
					Word611 |= mask;
					break;
				case (int)(612):
					Word612 |= mask;
					break;
				case (int)(613):
					Word613 |= mask;
					break;
				case (int)(614):
					Word614 |= mask;
					break;
				case (int)(615):
					Word615 |= mask;
					break;
				case (int)(616):
					Word616 |= mask;
					break;
				case (int)(617):
					Word617 |= mask;
					break;
				case (int)(618):
					Word618 |= mask;
					break;
				case (int)(619):
					Word619 |= mask;
					break;
				case (int)(620):
					Word620 |= mask;
					break;
				case (int)(621):
					Word621 |= mask;
					break;
				case (int)(622):
					Word622 |= mask;
					break;
				case (int)(623):
					Word623 |= mask;
					break;
				case (int)(624):
					Word624 |= mask;
					break;
				case (int)(625):
					Word625 |= mask;
					break;
				case (int)(626):
					Word626 |= mask;
					break;
				case (int)(627):
					Word627 |= mask;
					break;
				case (int)(628):
					Word628 |= mask;
					break;
				case (int)(629):
					Word629 |= mask;
					break;
				case (int)(630):
					Word630 |= mask;
					break;
				case (int)(631):
					Word631 |= mask;
					break;
				case (int)(632):
					Word632 |= mask;
					break;
				case (int)(633):
					Word633 |= mask;
					break;
				case (int)(634):
					Word634 |= mask;
					break;
				case (int)(635):
					Word635 |= mask;
					break;
				case (int)(636):
					Word636 |= mask;
					break;
				case (int)(637):
					Word637 |= mask;
					break;
				case (int)(638):
					Word638 |= mask;
					break;
				case (int)(639):
					Word639 |= mask;
					break;
				// Word640 begins at element 40960, because 640 × 64 = 40960.
				case (int)(640):
					Word640 |= mask;
					break;
				case (int)(641):
					Word641 |= mask;
					break;
				case (int)(642):
					Word642 |= mask;
					break;
				case (int)(643):
					Word643 |= mask;
					break;
				case (int)(644):
					Word644 |= mask;
					break;
				case (int)(645):
					Word645 |= mask;
					break;
				case (int)(646):
					Word646 |= mask;
					break;
				case (int)(647):
					Word647 |= mask;
					break;
				case (int)(648):
					Word648 |= mask;
					break;
				case (int)(649):
					Word649 |= mask;
					break;
				case (int)(650):
					Word650 |= mask;
					break;
				case (int)(651):
					Word651 |= mask;
					break;
				case (int)(652):
					Word652 |= mask;
					break;
				case (int)(653):
					Word653 |= mask;
					break;
				case (int)(654):
					Word654 |= mask;
					break;
				case (int)(655):
					Word655 |= mask;
					break;
				case (int)(656):
					Word656 |= mask;
					break;
				case (int)(657):
					Word657 |= mask;
					break;
				case (int)(658):
					Word658 |= mask;
					break;
				case (int)(659):
					Word659 |= mask;
					break;
				case (int)(660):
					Word660 |= mask;
					break;
				case (int)(661):
					Word661 |= mask;
					break;
				case (int)(662):
					Word662 |= mask;
					break;
				case (int)(663):
					Word663 |= mask;
					break;
				case (int)(664):
					Word664 |= mask;
					break;
				case (int)(665):
					Word665 |= mask;
					break;
				case (int)(666):
					Word666 |= mask;
					break;
				case (int)(667):
					Word667 |= mask;
					break;
				case (int)(668):
					Word668 |= mask;
					break;
				case (int)(669):
					Word669 |= mask;
					break;
				case (int)(670):
					Word670 |= mask;
					break;
				case (int)(671):
					Word671 |= mask;
					break;
				case (int)(672):
					Word672 |= mask;
					break;
				case (int)(673):
					Word673 |= mask;
					break;
				case (int)(674):
					Word674 |= mask;
					break;
				case (int)(675):
					Word675 |= mask;
					break;
				case (int)(676):
					Word676 |= mask;
					break;
				case (int)(677):
					Word677 |= mask;
					break;
				case (int)(678):
					Word678 |= mask;
					break;
				case (int)(679):
					Word679 |= mask;
					break;
				case (int)(680):
					Word680 |= mask;
					break;
				case (int)(681):
					Word681 |= mask;
					break;
				case (int)(682):
					Word682 |= mask;
					break;
				case (int)(683):
					Word683 |= mask;
					break;
				case (int)(684):
					Word684 |= mask;
					break;
				case (int)(685):
					Word685 |= mask;
					break;
				case (int)(686):
					Word686 |= mask;
					break;
				case (int)(687):
					Word687 |= mask;
					break;
				case (int)(688):
					Word688 |= mask;
					break;
				case (int)(689):
					Word689 |= mask;
					break;
				case (int)(690):
					Word690 |= mask;
					break;
				case (int)(691):
					Word691 |= mask;
					break;
				case (int)(692):
					Word692 |= mask;
					break;
				case (int)(693):
					Word693 |= mask;
					break;
				case (int)(694):
					Word694 |= mask;
					break;
				case (int)(695):
					Word695 |= mask;
					break;
				case (int)(696):
					Word696 |= mask;
					break;
				case (int)(697):
					Word697 |= mask;
					break;
				case (int)(698):
					Word698 |= mask;
					break;
				case (int)(699):
					Word699 |= mask;
					break;
				// Word700 holds elements 44800 through 44863. Element 44801 gives remainder 1, so
				// the mask is 2.
				case (int)(700):
					Word700 |= mask;
					break;
				case (int)(701):
					Word701 |= mask;
					break;
				case (int)(702):
					Word702 |= mask;
					break;
				case (int)(703):
					Word703 |= mask;
					break;
				case (int)(704):
					Word704 |= mask;
					break;
				case (int)(705):
					Word705 |= mask;
					break;
				case (int)(706):
					Word706 |= mask;
					break;
				case (int)(707):
					Word707 |= mask;
					break;
				case (int)(708):
					Word708 |= mask;
					break;
				case (int)(709):
					Word709 |= mask;
					break;
				case (int)(710):
					Word710 |= mask;
					break;
				case (int)(711):
					Word711 |= mask;
					break;
				case (int)(712):
					Word712 |= mask;
					break;
				case (int)(713):
					Word713 |= mask;
					break;
				case (int)(714):
					Word714 |= mask;
					break;
				case (int)(715):
					Word715 |= mask;
					break;
				case (int)(716):
					Word716 |= mask;
					break;
				case (int)(717):
					Word717 |= mask;
					break;
				case (int)(718):
					Word718 |= mask;
					break;
				case (int)(719):
					Word719 |= mask;
					break;
				case (int)(720):
					Word720 |= mask;
					break;
				case (int)(721):
					Word721 |= mask;
					break;
				case (int)(722):
					Word722 |= mask;
					break;
				case (int)(723):
					Word723 |= mask;
					break;
				case (int)(724):
					Word724 |= mask;
					break;
				case (int)(725):
					Word725 |= mask;
					break;
				case (int)(726):
					Word726 |= mask;
					break;
				case (int)(727):
					Word727 |= mask;
					break;
				case (int)(728):
					Word728 |= mask;
					break;
				case (int)(729):
					Word729 |= mask;
					break;
				case (int)(730):
					Word730 |= mask;
					break;
				case (int)(731):
					Word731 |= mask;
					break;
				case (int)(732):
					Word732 |= mask;
					break;
				case (int)(733):
					Word733 |= mask;
					break;
				case (int)(734):
					Word734 |= mask;
					break;
				case (int)(735):
					Word735 |= mask;
					break;
				case (int)(736):
					Word736 |= mask;
					break;
				case (int)(737):
					Word737 |= mask;
					break;
				case (int)(738):
					Word738 |= mask;
					break;
				case (int)(739):
					Word739 |= mask;
					break;
				case (int)(740):
					Word740 |= mask;
					break;
				case (int)(741):
					Word741 |= mask;
					break;
				case (int)(742):
					Word742 |= mask;
					break;
				case (int)(743):
					Word743 |= mask;
					break;
				case (int)(744):
					Word744 |= mask;
					break;
				case (int)(745):
					Word745 |= mask;
					break;
				case (int)(746):
					Word746 |= mask;
					break;
				case (int)(747):
					Word747 |= mask;
					break;
				case (int)(748):
					Word748 |= mask;
					break;
				case (int)(749):
					Word749 |= mask;
					break;
				case (int)(750):
					Word750 |= mask;
					break;
				case (int)(751):
					Word751 |= mask;
					break;
				case (int)(752):
					Word752 |= mask;
					break;
				case (int)(753):
					Word753 |= mask;
					break;
				case (int)(754):
					Word754 |= mask;
					break;
				case (int)(755):
					Word755 |= mask;
					break;
				case (int)(756):
					Word756 |= mask;
					break;
				case (int)(757):
					Word757 |= mask;
					break;
				case (int)(758):
					Word758 |= mask;
					break;
				case (int)(759):
					Word759 |= mask;
					break;
				case (int)(760):
					Word760 |= mask;
					break;
				case (int)(761):
					Word761 |= mask;
					break;
				case (int)(762):
					Word762 |= mask;
					break;
				case (int)(763):
					Word763 |= mask;
					break;
				case (int)(764):
					Word764 |= mask;
					break;
				case (int)(765):
					Word765 |= mask;
					break;
				case (int)(766):
					Word766 |= mask;
					break;
				// Word767 holds elements 49088 through 49151, the last word of the third quarter.
				case (int)(767):
					Word767 |= mask;
					break;
				// Word768 begins at element 49152, three quarters of 65536.
				case (int)(768):
					Word768 |= mask;
					break;
				case (int)(769):
					Word769 |= mask;
					break;
				case (int)(770):
					Word770 |= mask;
					break;
				case (int)(771):
					Word771 |= mask;
					break;
				case (int)(772):
					Word772 |= mask;
					break;
				case (int)(773):
					Word773 |= mask;
					break;
				case (int)(774):
					Word774 |= mask;
					break;
				case (int)(775):
					Word775 |= mask;
					break;
				case (int)(776):
					Word776 |= mask;
					break;
				case (int)(777):
					Word777 |= mask;
					break;
				case (int)(778):
					Word778 |= mask;
					break;
				case (int)(779):
					Word779 |= mask;
					break;
				case (int)(780):
					Word780 |= mask;
					break;
				case (int)(781):
					Word781 |= mask;
					break;
				case (int)(782):
					Word782 |= mask;
					break;
				case (int)(783):
					Word783 |= mask;
					break;
				case (int)(784):
					Word784 |= mask;
					break;
				case (int)(785):
					Word785 |= mask;
					break;
				case (int)(786):
					Word786 |= mask;
					break;
				case (int)(787):
					Word787 |= mask;
					break;
				case (int)(788):
					Word788 |= mask;
					break;
				case (int)(789):
					Word789 |= mask;
					break;
				case (int)(790):
					Word790 |= mask;
					break;
				case (int)(791):
					Word791 |= mask;
					break;
				case (int)(792):
					Word792 |= mask;
					break;
				case (int)(793):
					Word793 |= mask;
					break;
				case (int)(794):
					Word794 |= mask;
					break;
				case (int)(795):
					Word795 |= mask;
					break;
				case (int)(796):
					Word796 |= mask;
					break;
				case (int)(797):
					Word797 |= mask;
					break;
				case (int)(798):
					Word798 |= mask;
					break;
				case (int)(799):
					Word799 |= mask;
					break;
				// Word800 holds elements 51200 through 51263.
				case (int)(800):
					Word800 |= mask;
					break;
				case (int)(801):
					Word801 |= mask;
					break;
				case (int)(802):
					Word802 |= mask;
					break;
				case (int)(803):
					Word803 |= mask;
					break;
				case (int)(804):
					Word804 |= mask;
					break;
				case (int)(805):
					Word805 |= mask;
					break;
				case (int)(806):
					Word806 |= mask;
					break;
				case (int)(807):
					Word807 |= mask;
					break;
				case (int)(808):
					Word808 |= mask;
					break;
				case (int)(809):
					Word809 |= mask;
					break;
				case (int)(810):
					Word810 |= mask;
					break;
				case (int)(811):
					Word811 |= mask;
					break;
				case (int)(812):
					Word812 |= mask;
					break;
				case (int)(813):
					Word813 |= mask;
					break;
				case (int)(814):
					Word814 |= mask;
					break;
				case (int)(815):
					Word815 |= mask;
					break;
				case (int)(816):
					Word816 |= mask;
					break;
				case (int)(817):
					Word817 |= mask;
					break;
				case (int)(818):
					Word818 |= mask;
					break;
				case (int)(819):
					Word819 |= mask;
					break;
				case (int)(820):
					Word820 |= mask;
					break;
				case (int)(821):
					Word821 |= mask;
					break;
				case (int)(822):
					Word822 |= mask;
					break;
				case (int)(823):
					Word823 |= mask;
					break;
				case (int)(824):
					Word824 |= mask;
					break;
				case (int)(825):
					Word825 |= mask;
					break;
				case (int)(826):
					Word826 |= mask;
					break;
				case (int)(827):
					Word827 |= mask;
					break;
				case (int)(828):
					Word828 |= mask;
					break;
				case (int)(829):
					Word829 |= mask;
					break;
				case (int)(830):
					Word830 |= mask;
					break;
				case (int)(831):
					Word831 |= mask;
					break;
				case (int)(832):
					Word832 |= mask;
					break;
				case (int)(833):
					Word833 |= mask;
					break;
				case (int)(834):
					Word834 |= mask;
					break;
				case (int)(835):
					Word835 |= mask;
					break;
				case (int)(836):
					Word836 |= mask;
					break;
				case (int)(837):
					Word837 |= mask;
					break;
				case (int)(838):
					Word838 |= mask;
					break;
				case (int)(839):
					Word839 |= mask;
					break;
				case (int)(840):
					Word840 |= mask;
					break;
				case (int)(841):
					Word841 |= mask;
					break;
				case (int)(842):
					Word842 |= mask;
					break;
				case (int)(843):
					Word843 |= mask;
					break;
				case (int)(844):
					Word844 |= mask;
					break;
				case (int)(845):
					Word845 |= mask;
					break;
				case (int)(846):
					Word846 |= mask;
					break;
				case (int)(847):
					Word847 |= mask;
					break;
				case (int)(848):
					Word848 |= mask;
					break;
				case (int)(849):
					Word849 |= mask;
					break;
				case (int)(850):
					Word850 |= mask;
					break;
				case (int)(851):
					Word851 |= mask;
					break;
				case (int)(852):
					Word852 |= mask;
					break;
				case (int)(853):
					Word853 |= mask;
					break;
				case (int)(854):
					Word854 |= mask;
					break;
				case (int)(855):
					Word855 |= mask;
					break;
				case (int)(856):
					Word856 |= mask;
					break;
				case (int)(857):
					Word857 |= mask;
					break;
				case (int)(858):
					Word858 |= mask;
					break;
				case (int)(859):
					Word859 |= mask;
					break;
				case (int)(860):
					Word860 |= mask;
					break;
				case (int)(861):
					Word861 |= mask;
					break;
				case (int)(862):
					Word862 |= mask;
					break;
				case (int)(863):
					Word863 |= mask;
					break;
				case (int)(864):
					Word864 |= mask;
					break;
				case (int)(865):
					Word865 |= mask;
					break;
				case (int)(866):
					Word866 |= mask;
					break;
				case (int)(867):
					Word867 |= mask;
					break;
				case (int)(868):
					Word868 |= mask;
					break;
				case (int)(869):
					Word869 |= mask;
					break;
				case (int)(870):
					Word870 |= mask;
					break;
				case (int)(871):
					Word871 |= mask;
					break;
				case (int)(872):
					Word872 |= mask;
					break;
				case (int)(873):
					Word873 |= mask;
					break;
				case (int)(874):
					Word874 |= mask;
					break;
				case (int)(875):
					Word875 |= mask;
					break;
				case (int)(876):
					Word876 |= mask;
					break;
				case (int)(877):
					Word877 |= mask;
					break;
				case (int)(878):
					Word878 |= mask;
					break;
				case (int)(879):
					Word879 |= mask;
					break;
				case (int)(880):
					Word880 |= mask;
					break;
				case (int)(881):
					Word881 |= mask;
					break;
				case (int)(882):
					Word882 |= mask;
					break;
				case (int)(883):
					Word883 |= mask;
					break;
				case (int)(884):
					Word884 |= mask;
					break;
				case (int)(885):
					Word885 |= mask;
					break;
				case (int)(886):
					Word886 |= mask;
					break;
				case (int)(887):
					Word887 |= mask;
					break;
				case (int)(888):
					Word888 |= mask;
					break;
				case (int)(889):
					Word889 |= mask;
					break;
				case (int)(890):
					Word890 |= mask;
					break;
				case (int)(891):
					Word891 |= mask;
					break;
				case (int)(892):
					Word892 |= mask;
					break;
				case (int)(893):
					Word893 |= mask;
					break;
				case (int)(894):
					Word894 |= mask;
					break;
				case (int)(895):
					Word895 |= mask;
					break;
				// Word896 begins at element 57344, because 896 × 64 = 57344.
				case (int)(896):
					Word896 |= mask;
					break;
				case (int)(897):
					Word897 |= mask;
					break;
				case (int)(898):
					Word898 |= mask;
					break;
				case (int)(899):
					Word899 |= mask;
					break;
				// Word900 holds elements 57600 through 57663. Element 57663 sets the top bit.
				case (int)(900):
					Word900 |= mask;
					break;
				case (int)(901):
					Word901 |= mask;
					break;
				case (int)(902):
					Word902 |= mask;
					break;
				case (int)(903):
					Word903 |= mask;
					break;
				case (int)(904):
					Word904 |= mask;
					break;
				case (int)(905):
					Word905 |= mask;
					break;
				case (int)(906):
					Word906 |= mask;
					break;
				case (int)(907):
					Word907 |= mask;
					break;
				case (int)(908):
					Word908 |= mask;
					break;
				case (int)(909):
					Word909 |= mask;
					break;
				case (int)(910):
					Word910 |= mask;
					break;
				case (int)(911):
					Word911 |= mask;
					break;
				case (int)(912):
					Word912 |= mask;
					break;
				case (int)(913):
					Word913 |= mask;
					break;
				case (int)(914):
					Word914 |= mask;
					break;
				case (int)(915):
					Word915 |= mask;
					break;
				case (int)(916):
					Word916 |= mask;
					break;
				case (int)(917):
					Word917 |= mask;
					break;
				case (int)(918):
					Word918 |= mask;
					break;
				case (int)(919):
					Word919 |= mask;
					break;
				case (int)(920):
					Word920 |= mask;
					break;
				case (int)(921):
					Word921 |= mask;
					break;
				case (int)(922):
					Word922 |= mask;
					break;
				case (int)(923):
					Word923 |= mask;
					break;
				case (int)(924):
					Word924 |= mask;
					break;
				case (int)(925):
					Word925 |= mask;
					break;
				case (int)(926):
					Word926 |= mask;
					break;
				case (int)(927):
					Word927 |= mask;
					break;
				case (int)(928):
					Word928 |= mask;
					break;
				case (int)(929):
					Word929 |= mask;
					break;
				case (int)(930):
					Word930 |= mask;
					break;
				case (int)(931):
					Word931 |= mask;
					break;
				case (int)(932):
					Word932 |= mask;
					break;
				case (int)(933):
					Word933 |= mask;
					break;
				case (int)(934):
					Word934 |= mask;
					break;
				case (int)(935):
					Word935 |= mask;
					break;
				case (int)(936):
					Word936 |= mask;
					break;
				case (int)(937):
					Word937 |= mask;
					break;
				case (int)(938):
					Word938 |= mask;
					break;
				case (int)(939):
					Word939 |= mask;
					break;
				case (int)(940):
					Word940 |= mask;
					break;
				case (int)(941):
					Word941 |= mask;
					break;
				case (int)(942):
					Word942 |= mask;
					break;
				case (int)(943):
					Word943 |= mask;
					break;
				case (int)(944):
					Word944 |= mask;
					break;
				case (int)(945):
					Word945 |= mask;
					break;
				case (int)(946):
					Word946 |= mask;
					break;
				case (int)(947):
					Word947 |= mask;
					break;
				case (int)(948):
					Word948 |= mask;
					break;
				case (int)(949):
					Word949 |= mask;
					break;
				case (int)(950):
					Word950 |= mask;
					break;
				case (int)(951):
					Word951 |= mask;
					break;
				case (int)(952):
					Word952 |= mask;
					break;
				case (int)(953):
					Word953 |= mask;
					break;
				case (int)(954):
					Word954 |= mask;
					break;
				case (int)(955):
					Word955 |= mask;
					break;
				case (int)(956):
					Word956 |= mask;
					break;
				case (int)(957):
					Word957 |= mask;
					break;
				case (int)(958):
					Word958 |= mask;
					break;
				// Word959 holds elements 61376 through 61439.
				case (int)(959):
					Word959 |= mask;
					break;
				// Word960 begins at element 61440, because 960 × 64 = 61440.
				case (int)(960):
					Word960 |= mask;
					break;
				case (int)(961):
					Word961 |= mask;
					break;
				case (int)(962):
					Word962 |= mask;
					break;
				case (int)(963):
					Word963 |= mask;
					break;
				case (int)(964):
					Word964 |= mask;
					break;
				case (int)(965):
					Word965 |= mask;
					break;
				case (int)(966):
					Word966 |= mask;
					break;
				case (int)(967):
					Word967 |= mask;
					break;
				case (int)(968):
					Word968 |= mask;
					break;
				case (int)(969):
					Word969 |= mask;
					break;
				case (int)(970):
					Word970 |= mask;
					break;
				case (int)(971):
					Word971 |= mask;
					break;
				case (int)(972):
					Word972 |= mask;
					break;
				case (int)(973):
					Word973 |= mask;
					break;
				case (int)(974):
					Word974 |= mask;
					break;
				case (int)(975):
					Word975 |= mask;
					break;
				case (int)(976):
					Word976 |= mask;
					break;
				case (int)(977):
					Word977 |= mask;
					break;
				case (int)(978):
					Word978 |= mask;
					break;
				case (int)(979):
					Word979 |= mask;
					break;
				case (int)(980):
					Word980 |= mask;
					break;
				case (int)(981):
					Word981 |= mask;
					break;
				case (int)(982):
					Word982 |= mask;
					break;
				case (int)(983):
					Word983 |= mask;
					break;
				case (int)(984):
					Word984 |= mask;
					break;
				case (int)(985):
					Word985 |= mask;
					break;
				case (int)(986):
					Word986 |= mask;
					break;
				case (int)(987):
					Word987 |= mask;
					break;
				case (int)(988):
					Word988 |= mask;
					break;
				case (int)(989):
					Word989 |= mask;
					break;
				case (int)(990):
					Word990 |= mask;
					break;
				case (int)(991):
					Word991 |= mask;
					break;
				case (int)(992):
					Word992 |= mask;
					break;
				case (int)(993):
					Word993 |= mask;
					break;
				case (int)(994):
					Word994 |= mask;
					break;
				case (int)(995):
					Word995 |= mask;
					break;
				case (int)(996):
					Word996 |= mask;
					break;
				case (int)(997):
					Word997 |= mask;
					break;
				case (int)(998):
					Word998 |= mask;
					break;
				case (int)(999):
					Word999 |= mask;
					break;
				// Word1000 holds elements 64000 through 64063. Element 64032 gives remainder 32,
				// so the mask is 1 << 32 = 4294967296.
				case (int)(1000):
					Word1000 |= mask;
					break;
				case (int)(1001):
					Word1001 |= mask;
					break;
				case (int)(1002):
					Word1002 |= mask;
					break;
				case (int)(1003):
					Word1003 |= mask;
					break;
				case (int)(1004):
					Word1004 |= mask;
					break;
				case (int)(1005):
					Word1005 |= mask;
					break;
				case (int)(1006):
					Word1006 |= mask;
					break;
				case (int)(1007):
					Word1007 |= mask;
					break;
				case (int)(1008):
					Word1008 |= mask;
					break;
				case (int)(1009):
					Word1009 |= mask;
					break;
				case (int)(1010):
					Word1010 |= mask;
					break;
				case (int)(1011):
					Word1011 |= mask;
					break;
				case (int)(1012):
					Word1012 |= mask;
					break;
				case (int)(1013):
					Word1013 |= mask;
					break;
				case (int)(1014):
					Word1014 |= mask;
					break;
				case (int)(1015):
					Word1015 |= mask;
					break;
				case (int)(1016):
					Word1016 |= mask;
					break;
				case (int)(1017):
					Word1017 |= mask;
					break;
				case (int)(1018):
					Word1018 |= mask;
					break;
				case (int)(1019):
					Word1019 |= mask;
					break;
				case (int)(1020):
					Word1020 |= mask;
					break;
				case (int)(1021):
					Word1021 |= mask;
					break;
				case (int)(1022):
					Word1022 |= mask;
					break;
				// Word1023 is the last field and holds elements 65472 through 65535. Element
				// 65535, the largest char value, sets its bit 63. Any char value converted to int
				// therefore lands in some case.
				case (int)(1023):
					Word1023 |= mask;
					break;
				// Reached when the quotient is 1024 or more, that is, for any element above 65535
				// or any negative element after the uint reinterpretation. Element 65536 gives
				// quotient 1024, and -1 gives 67108863.
				default:
					// The exception carries no parameter name or message. It is thrown after the
					// mask is computed but before any field is written, so the set is left exactly
					// as it was.
					throw (new System.ArgumentOutOfRangeException());
			}
		}
    }
}
