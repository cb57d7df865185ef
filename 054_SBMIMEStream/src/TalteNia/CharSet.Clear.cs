/*
 * Removes one element code from a fixed set of 65536 codes that is stored as 1024 separate 64-bit
 * fields, Word0 through Word1023, each holding one bit per code. The code's quotient by 64 selects
 * the field through the switch, and its low six bits select the bit, which is cleared with an AND
 * mask while every other bit and field keeps its value. Codes from 0 to 65535 each map to exactly
 * one bit, and any other value, negative or too large, throws before a field is written. Because
 * the struct is a value type, the call changes only the instance it runs on, so calling it on a
 * copy, such as one read from a property, leaves the stored set unchanged.
 */
using System;
namespace TalteNia
{
    [Serializable]
    internal partial struct CharSet
    {
        /// <summary>
        /// Clears the bit for aElement, if it is set, and does nothing more: clearing a bit that is
        /// already zero leaves the field as it was, so repeated calls on the same code are
        /// harmless. The call returns nothing and gives no sign of whether the code was in the set.
        /// Valid input is 0 to 65535, since 1024 fields times 64 bits gives 65536 codes; any other
        /// value ends in the default case and throws.
        /// </summary>
        public void Clear(int aElement)
        {
            // The one-bit constant must be 64 bits wide. An int 1 shifted by a count takes only
            // the low five bits of that count, so 1 << 36 as an int would equal 1 << 4, which is
            // 16, and would clear the wrong bit for every in-field position from 32 to 63.
            // Shifting a ulong uses the low six bits of the count, so positions 0 to 63 all reach
            // their own bit.
            const ulong one = 1;

            // The cast to uint sends negative codes to very large word numbers, so they reach the
            // default case and throw instead of landing in a low case. The quotient picks the
            // field and aElement & 0x3F picks the bit within it. For example, 200 / 64 = 3 and 200
            // & 63 = 8, so code 200 clears bit 8 of Word3. Code 65535 gives word 1023, bit 63.
            switch ((uint)aElement / 64)
            {
                // Word0 holds codes 0 to 63, with code n at bit n. Code 0 gives the shift count 0,
                // so the mask ~(1 << 0) is 0xFFFFFFFFFFFFFFFE and only the lowest bit is dropped.
                case 0:
                    // ~(one << k) has every bit set except bit k, so the AND keeps the other 63
                    // bits as they are. For example, if Word0 is 11 (binary 1011), clearing code 1
                    // gives 11 & ~2 = 9, and clearing code 2 afterwards leaves 9 because that bit
                    // is already zero.
                    Word0 = Word0 & ~(one << (aElement & 0x3F));
                    // Each case ends with break, so one call touches exactly one field; without
                    // the break a case would not compile in C#, since falling into the next label
                    // is not allowed.
                    break;
                // Word1 holds codes 64 to 127. Code 100 is 0b1100100, its low six bits are
                // 0b100100, which is 36, so bit 36 of Word1 is cleared; this is one of the
                // positions above 31 that needs the 64-bit constant.
                case 1:
                    // If Word1 has all 64 bits set, clearing code 127 removes its top bit and
                    // leaves 0x7FFFFFFFFFFFFFFF, while codes 64 to 126 stay in the set.
                    Word1 = Word1 & ~(one << (aElement & 0x3F));
                    break;
                // Word2 holds codes 128 to 191. Codes 127 and 128 lie in adjacent fields, Word1
                // bit 63 and Word2 bit 0, so clearing one never touches the other.
                case 2:
                    Word2 = Word2 & ~(one << (aElement & 0x3F));
                    break;
                // Word3 holds codes 192 to 255; code 255 minus 192 is 63, so it clears the top bit
                // of Word3.
                case 3:
                    // If Word3 is 0x1FF, with bits 0 to 8 set, clearing the code that lands on bit
                    // 8 leaves 0xFF, and the eight lower codes remain members.
                    Word3 = Word3 & ~(one << (aElement & 0x3F));
                    break;
                // Word4 holds codes 256 to 319. Code 300 gives 300 - 256 = 44, and the mask is ~(1
                // << 44), which is 0xFFFFEFFFFFFFFFFF.
                case 4:
                    Word4 = Word4 & ~(one << (aElement & 0x3F));
                    break;
                case 5:
                    Word5 = Word5 & ~(one << (aElement & 0x3F));
                    break;
                case 6:
                    Word6 = Word6 & ~(one << (aElement & 0x3F));
                    break;
                // Word7 holds codes 448 to 511; code 500 lands on bit 52, since 500 - 448 = 52.
                case 7:
                    Word7 = Word7 & ~(one << (aElement & 0x3F));
                    break;
                // Word8 holds codes 512 to 575. Code 512 is 0x200; the & 0x3F keeps only the low
                // six bits, which are all zero, so the shift count is 0 and bit 0 of Word8 is
                // cleared.
                case 8:
                    Word8 = Word8 & ~(one << (aElement & 0x3F));
                    break;
                case 9:
                    Word9 = Word9 & ~(one << (aElement & 0x3F));
                    break;
                // Word10 holds codes 640 to 703; code 700 lands on bit 60, because 700 - 640 = 60.
                case 10:
                    Word10 = Word10 & ~(one << (aElement & 0x3F));
                    break;
                case 11:
                    Word11 = Word11 & ~(one << (aElement & 0x3F));
                    break;
                case 12:
                    Word12 = Word12 & ~(one << (aElement & 0x3F));
                    break;
                case 13:
                    Word13 = Word13 & ~(one << (aElement & 0x3F));
                    break;
                case 14:
                    Word14 = Word14 & ~(one << (aElement & 0x3F));
                    break;
                // Word15 holds codes 960 to 1023. Code 1000 lands on bit 40, whose mask is
                // 0xFFFFFEFFFFFFFFFF.
                case 15:
                    Word15 = Word15 & ~(one << (aElement & 0x3F));
                    break;
                // Word16 starts the codes from 1024 to 1087; code 1024 is 0x400, so the quotient
                // is 16 and the shift count is 0.
                case 16:
                    Word16 = Word16 & ~(one << (aElement & 0x3F));
                    break;
                case 17:
                    Word17 = Word17 & ~(one << (aElement & 0x3F));
                    break;
                case 18:
                    Word18 = Word18 & ~(one << (aElement & 0x3F));
                    break;
                case 19:
                    Word19 = Word19 & ~(one << (aElement & 0x3F));
                    break;
                // Word20 holds codes 1280 to 1343; code 1300 gives 1300 - 1280 = 20, so bit 20 is
                // cleared and the other 63 bits of Word20 are kept.
                case 20:
                    Word20 = Word20 & ~(one << (aElement & 0x3F));
                    break;
                case 21:
                    Word21 = Word21 & ~(one << (aElement & 0x3F));
                    break;
                case 22:
                    Word22 = Word22 & ~(one << (aElement & 0x3F));
                    break;
                case 23:
                    Word23 = Word23 & ~(one << (aElement & 0x3F));
                    break;
                case 24:
                    Word24 = Word24 & ~(one << (aElement & 0x3F));
                    break;
                // Word25 holds codes 1600 to 1663; code 1650 lands on bit 50.
                case 25:
                    Word25 = Word25 & ~(one << (aElement & 0x3F));
                    break;
                case 26:
                    Word26 = Word26 & ~(one << (aElement & 0x3F));
                    break;
                case 27:
                    Word27 = Word27 & ~(one << (aElement & 0x3F));
                    break;
                case 28:
                    Word28 = Word28 & ~(one << (aElement & 0x3F));
                    break;
                case 29:
                    Word29 = Word29 & ~(one << (aElement & 0x3F));
                    break;
                case 30:
                    Word30 = Word30 & ~(one << (aElement & 0x3F));
                    break;
                // Word31 holds codes 1984 to 2047, and code 2047 is its bit 63; the next code,
                // 2048, moves on to Word32.
                case 31:
                    Word31 = Word31 & ~(one << (aElement & 0x3F));
                    break;
                // Word32 holds codes 2048 to 2111, with 2048 at bit 0, so the first 32 fields
                // together cover codes 0 to 2047.
                case 32:
                    Word32 = Word32 & ~(one << (aElement & 0x3F));
                    break;
                case 33:
                    Word33 = Word33 & ~(one << (aElement & 0x3F));
                    break;
                case 34:
                    Word34 = Word34 & ~(one << (aElement & 0x3F));
                    break;
                case 35:
                    Word35 = Word35 & ~(one << (aElement & 0x3F));
                    break;
                case 36:
                    Word36 = Word36 & ~(one << (aElement & 0x3F));
                    break;
                case 37:
                    Word37 = Word37 & ~(one << (aElement & 0x3F));
                    break;
                case 38:
                    Word38 = Word38 & ~(one << (aElement & 0x3F));
                    break;
                case 39:
                    Word39 = Word39 & ~(one << (aElement & 0x3F));
                    break;
                // Word40 holds codes 2560 to 2623; code 2600 gives 2600 - 2560 = 40, the same
                // in-field bit as code 1000 in Word15, so the same mask value is applied to a
                // different field.
                case 40:
                    Word40 = Word40 & ~(one << (aElement & 0x3F));
                    break;
                case 41:
                    Word41 = Word41 & ~(one << (aElement & 0x3F));
                    break;
                case 42:
                    Word42 = Word42 & ~(one << (aElement & 0x3F));
                    break;
                case 43:
                    Word43 = Word43 & ~(one << (aElement & 0x3F));
                    break;
                case 44:
                    Word44 = Word44 & ~(one << (aElement & 0x3F));
                    break;
                case 45:
                    Word45 = Word45 & ~(one << (aElement & 0x3F));
                    break;
                case 46:
                    Word46 = Word46 & ~(one << (aElement & 0x3F));
                    break;
                case 47:
                    Word47 = Word47 & ~(one << (aElement & 0x3F));
                    break;
                // Word48 holds codes 3072 to 3135; code 3100 lands on bit 28.
                case 48:
                    Word48 = Word48 & ~(one << (aElement & 0x3F));
                    break;
                case 49:
                    Word49 = Word49 & ~(one << (aElement & 0x3F));
                    break;
                // Word50 holds codes 3200 to 3263; code 3210 lands on bit 10, so the mask is
                // ~0x400 and the AND drops only that bit.
                case 50:
                    Word50 = Word50 & ~(one << (aElement & 0x3F));
                    break;
                case 51:
                    Word51 = Word51 & ~(one << (aElement & 0x3F));
                    break;
                case 52:
                    Word52 = Word52 & ~(one << (aElement & 0x3F));
                    break;
                case 53:
                    Word53 = Word53 & ~(one << (aElement & 0x3F));
                    break;
                case 54:
                    Word54 = Word54 & ~(one << (aElement & 0x3F));
                    break;
                case 55:
                    Word55 = Word55 & ~(one << (aElement & 0x3F));
                    break;
                case 56:
                    Word56 = Word56 & ~(one << (aElement & 0x3F));
                    break;
                case 57:
                    Word57 = Word57 & ~(one << (aElement & 0x3F));
                    break;
                case 58:
                    Word58 = Word58 & ~(one << (aElement & 0x3F));
                    break;
                case 59:
                    Word59 = Word59 & ~(one << (aElement & 0x3F));
                    break;
                case 60:
                    Word60 = Word60 & ~(one << (aElement & 0x3F));
                    break;
                case 61:
                    Word61 = Word61 & ~(one << (aElement & 0x3F));
                    break;
                case 62:
                    Word62 = Word62 & ~(one << (aElement & 0x3F));
                    break;
                // Word63 holds codes 4032 to 4095; code 4095 is its bit 63, and at that point the
                // first 64 fields cover 4096 codes.
                case 63:
                    Word63 = Word63 & ~(one << (aElement & 0x3F));
                    break;
                // Word64 holds codes 4096 to 4159; code 4096 has its low six bits at zero, so it
                // clears bit 0.
                case 64:
                    Word64 = Word64 & ~(one << (aElement & 0x3F));
                    break;
                case 65:
                    Word65 = Word65 & ~(one << (aElement & 0x3F));
                    break;
                case 66:
                    Word66 = Word66 & ~(one << (aElement & 0x3F));
                    break;
                case 67:
                    Word67 = Word67 & ~(one << (aElement & 0x3F));
                    break;
                case 68:
                    Word68 = Word68 & ~(one << (aElement & 0x3F));
                    break;
                case 69:
                    Word69 = Word69 & ~(one << (aElement & 0x3F));
                    break;
                case 70:
                    Word70 = Word70 & ~(one << (aElement & 0x3F));
                    break;
                case 71:
                    Word71 = Word71 & ~(one << (aElement & 0x3F));
                    break;
                case 72:
                    Word72 = Word72 & ~(one << (aElement & 0x3F));
                    break;
                case 73:
                    Word73 = Word73 & ~(one << (aElement & 0x3F));
                    break;
                case 74:
                    Word74 = Word74 & ~(one << (aElement & 0x3F));
                    break;
                // Word75 holds codes 4800 to 4863, from bit 0 for 4800 up to bit 63 for 4863.
                case 75:
                    Word75 = Word75 & ~(one << (aElement & 0x3F));
                    break;
                case 76:
                    Word76 = Word76 & ~(one << (aElement & 0x3F));
                    break;
                case 77:
                    Word77 = Word77 & ~(one << (aElement & 0x3F));
                    break;
                case 78:
                    Word78 = Word78 & ~(one << (aElement & 0x3F));
                    break;
                case 79:
                    Word79 = Word79 & ~(one << (aElement & 0x3F));
                    break;
                // Word80 holds codes 5120 to 5183; code 5150 lands on bit 30, the last position
                // that an int shift would also have reached correctly.
                case 80:
                    Word80 = Word80 & ~(one << (aElement & 0x3F));
                    break;
                case 81:
                    Word81 = Word81 & ~(one << (aElement & 0x3F));
                    break;
                case 82:
                    Word82 = Word82 & ~(one << (aElement & 0x3F));
                    break;
                case 83:
                    Word83 = Word83 & ~(one << (aElement & 0x3F));
                    break;
                case 84:
                    Word84 = Word84 & ~(one << (aElement & 0x3F));
                    break;
                case 85:
                    Word85 = Word85 & ~(one << (aElement & 0x3F));
                    break;
                case 86:
                    Word86 = Word86 & ~(one << (aElement & 0x3F));
                    break;
                case 87:
                    Word87 = Word87 & ~(one << (aElement & 0x3F));
                    break;
                case 88:
                    Word88 = Word88 & ~(one << (aElement & 0x3F));
                    break;
                case 89:
                    Word89 = Word89 & ~(one << (aElement & 0x3F));
                    break;
                case 90:
                    Word90 = Word90 & ~(one << (aElement & 0x3F));
                    break;
                case 91:
                    Word91 = Word91 & ~(one << (aElement & 0x3F));
                    break;
                case 92:
                    Word92 = Word92 & ~(one << (aElement & 0x3F));
                    break;
                case 93:
                    Word93 = Word93 & ~(one << (aElement & 0x3F));
                    break;
                case 94:
                    Word94 = Word94 & ~(one << (aElement & 0x3F));
                    break;
                case 95:
                    Word95 = Word95 & ~(one << (aElement & 0x3F));
                    break;
                // Word96 holds codes 6144 to 6207; code 6200 lands on bit 56.
                case 96:
                    Word96 = Word96 & ~(one << (aElement & 0x3F));
                    break;
                case 97:
                    Word97 = Word97 & ~(one << (aElement & 0x3F));
                    break;
                case 98:
                    Word98 = Word98 & ~(one << (aElement & 0x3F));
                    break;
                case 99:
                    Word99 = Word99 & ~(one << (aElement & 0x3F));
                    break;
                // Word100 holds codes 6400 to 6463; code 6433 lands on bit 33, whose mask is
                // 0xFFFFFFFDFFFFFFFF.
                case 100:
                    Word100 = Word100 & ~(one << (aElement & 0x3F));
                    break;
                case 101:
                    Word101 = Word101 & ~(one << (aElement & 0x3F));
                    break;
                case 102:
                    Word102 = Word102 & ~(one << (aElement & 0x3F));
                    break;
                case 103:
                    Word103 = Word103 & ~(one << (aElement & 0x3F));
                    break;
                case 104:
                    Word104 = Word104 & ~(one << (aElement & 0x3F));
                    break;
                case 105:
                    Word105 = Word105 & ~(one << (aElement & 0x3F));
                    break;
                case 106:
                    Word106 = Word106 & ~(one << (aElement & 0x3F));
                    break;
                case 107:
                    Word107 = Word107 & ~(one << (aElement & 0x3F));
                    break;
                case 108:
                    Word108 = Word108 & ~(one << (aElement & 0x3F));
                    break;
                case 109:
                    Word109 = Word109 & ~(one << (aElement & 0x3F));
                    break;
                case 110:
                    Word110 = Word110 & ~(one << (aElement & 0x3F));
                    break;
                case 111:
                    Word111 = Word111 & ~(one << (aElement & 0x3F));
                    break;
                // Word112 holds codes 7168 to 7231. Code 7200 lands on bit 32; with an int
                // constant the shift 1 << 32 would give 1 and clear bit 0 instead, which is why
                // the constant is a ulong.
                case 112:
                    Word112 = Word112 & ~(one << (aElement & 0x3F));
                    break;
                case 113:
                    Word113 = Word113 & ~(one << (aElement & 0x3F));
                    break;
                case 114:
                    Word114 = Word114 & ~(one << (aElement & 0x3F));
                    break;
                case 115:
                    Word115 = Word115 & ~(one << (aElement & 0x3F));
                    break;
                case 116:
                    Word116 = Word116 & ~(one << (aElement & 0x3F));
                    break;
                case 117:
                    Word117 = Word117 & ~(one << (aElement & 0x3F));
                    break;
                case 118:
                    Word118 = Word118 & ~(one << (aElement & 0x3F));
                    break;
                case 119:
                    Word119 = Word119 & ~(one << (aElement & 0x3F));
                    break;
                case 120:
                    Word120 = Word120 & ~(one << (aElement & 0x3F));
                    break;
                case 121:
                    Word121 = Word121 & ~(one << (aElement & 0x3F));
                    break;
                case 122:
                    Word122 = Word122 & ~(one << (aElement & 0x3F));
                    break;
                case 123:
                    Word123 = Word123 & ~(one << (aElement & 0x3F));
                    break;
                case 124:
                    Word124 = Word124 & ~(one << (aElement & 0x3F));
                    break;
                case 125:
                    Word125 = Word125 & ~(one << (aElement & 0x3F));
                    break;
                case 126:
                    Word126 = Word126 & ~(one << (aElement & 0x3F));
                    break;
                // Word127 holds codes 8128 to 8191; code 8191 lands on bit 63.
                case 127:
                    Word127 = Word127 & ~(one << (aElement & 0x3F));
                    break;
                // Word128 holds codes 8192 to 8255; code 8192 is its bit 0, so the first 128
                // fields span codes 0 to 8191.
                case 128:
                    Word128 = Word128 & ~(one << (aElement & 0x3F));
                    break;
                case 129:
                    Word129 = Word129 & ~(one << (aElement & 0x3F));
                    break;
                case 130:
                    Word130 = Word130 & ~(one << (aElement & 0x3F));
                    break;
                case 131:
                    Word131 = Word131 & ~(one << (aElement & 0x3F));
                    break;
                case 132:
                    Word132 = Word132 & ~(one << (aElement & 0x3F));
                    break;
                case 133:
                    Word133 = Word133 & ~(one << (aElement & 0x3F));
                    break;
                case 134:
                    Word134 = Word134 & ~(one << (aElement & 0x3F));
                    break;
                case 135:
                    Word135 = Word135 & ~(one << (aElement & 0x3F));
                    break;
                case 136:
                    Word136 = Word136 & ~(one << (aElement & 0x3F));
                    break;
                case 137:
                    Word137 = Word137 & ~(one << (aElement & 0x3F));
                    break;
                case 138:
                    Word138 = Word138 & ~(one << (aElement & 0x3F));
                    break;
                case 139:
                    Word139 = Word139 & ~(one << (aElement & 0x3F));
                    break;
                case 140:
                    Word140 = Word140 & ~(one << (aElement & 0x3F));
                    break;
                case 141:
                    Word141 = Word141 & ~(one << (aElement & 0x3F));
                    break;
                case 142:
                    Word142 = Word142 & ~(one << (aElement & 0x3F));
                    break;
                case 143:
                    Word143 = Word143 & ~(one << (aElement & 0x3F));
                    break;
                case 144:
                    Word144 = Word144 & ~(one << (aElement & 0x3F));
                    break;
                case 145:
                    Word145 = Word145 & ~(one << (aElement & 0x3F));
                    break;
                case 146:
                    Word146 = Word146 & ~(one << (aElement & 0x3F));
                    break;
                case 147:
                    Word147 = Word147 & ~(one << (aElement & 0x3F));
                    break;
                case 148:
                    Word148 = Word148 & ~(one << (aElement & 0x3F));
                    break;
                case 149:
                    Word149 = Word149 & ~(one << (aElement & 0x3F));
                    break;
                // Word150 holds codes 9600 to 9663; code 9625 lands on bit 25.
                case 150:
                    Word150 = Word150 & ~(one << (aElement & 0x3F));
                    break;
                case 151:
                    Word151 = Word151 & ~(one << (aElement & 0x3F));
                    break;
                case 152:
                    Word152 = Word152 & ~(one << (aElement & 0x3F));
                    break;
                case 153:
                    Word153 = Word153 & ~(one << (aElement & 0x3F));
                    break;
                case 154:
                    Word154 = Word154 & ~(one << (aElement & 0x3F));
                    break;
                case 155:
                    Word155 = Word155 & ~(one << (aElement & 0x3F));
                    break;
                case 156:
                    Word156 = Word156 & ~(one << (aElement & 0x3F));
                    break;
                case 157:
                    Word157 = Word157 & ~(one << (aElement & 0x3F));
                    break;
                case 158:
                    Word158 = Word158 & ~(one << (aElement & 0x3F));
                    break;
                case 159:
                    Word159 = Word159 & ~(one << (aElement & 0x3F));
                    break;
                // Word160 holds codes 10240 to 10303; code 10300 lands on bit 60.
                case 160:
                    Word160 = Word160 & ~(one << (aElement & 0x3F));
                    break;
                case 161:
                    Word161 = Word161 & ~(one << (aElement & 0x3F));
                    break;
                case 162:
                    Word162 = Word162 & ~(one << (aElement & 0x3F));
                    break;
                case 163:
                    Word163 = Word163 & ~(one << (aElement & 0x3F));
                    break;
                case 164:
                    Word164 = Word164 & ~(one << (aElement & 0x3F));
                    break;
                case 165:
                    Word165 = Word165 & ~(one << (aElement & 0x3F));
                    break;
                case 166:
                    Word166 = Word166 & ~(one << (aElement & 0x3F));
                    break;
                case 167:
                    Word167 = Word167 & ~(one << (aElement & 0x3F));
                    break;
                case 168:
                    Word168 = Word168 & ~(one << (aElement & 0x3F));
                    break;
                case 169:
                    Word169 = Word169 & ~(one << (aElement & 0x3F));
                    break;
                case 170:
                    Word170 = Word170 & ~(one << (aElement & 0x3F));
                    break;
                case 171:
                    Word171 = Word171 & ~(one << (aElement & 0x3F));
                    break;
                case 172:
                    Word172 = Word172 & ~(one << (aElement & 0x3F));
                    break;
                case 173:
                    Word173 = Word173 & ~(one << (aElement & 0x3F));
                    break;
                case 174:
                    Word174 = Word174 & ~(one << (aElement & 0x3F));
                    break;
                // Word175 holds codes 11200 to 11263; code 11211 lands on bit 11, so the mask is
                // ~0x800.
                case 175:
                    Word175 = Word175 & ~(one << (aElement & 0x3F));
                    break;
                case 176:
                    Word176 = Word176 & ~(one << (aElement & 0x3F));
                    break;
                case 177:
                    Word177 = Word177 & ~(one << (aElement & 0x3F));
                    break;
                case 178:
                    Word178 = Word178 & ~(one << (aElement & 0x3F));
                    break;
                case 179:
                    Word179 = Word179 & ~(one << (aElement & 0x3F));
                    break;
                case 180:
                    Word180 = Word180 & ~(one << (aElement & 0x3F));
                    break;
                case 181:
                    Word181 = Word181 & ~(one << (aElement & 0x3F));
                    break;
                case 182:
                    Word182 = Word182 & ~(one << (aElement & 0x3F));
                    break;
                case 183:
                    Word183 = Word183 & ~(one << (aElement & 0x3F));
                    break;
                case 184:
                    Word184 = Word184 & ~(one << (aElement & 0x3F));
                    break;
                case 185:
                    Word185 = Word185 & ~(one << (aElement & 0x3F));
                    break;
                case 186:
                    Word186 = Word186 & ~(one << (aElement & 0x3F));
                    break;
                case 187:
                    Word187 = Word187 & ~(one << (aElement & 0x3F));
                    break;
                case 188:
                    Word188 = Word188 & ~(one << (aElement & 0x3F));
                    break;
                case 189:
                    Word189 = Word189 & ~(one << (aElement & 0x3F));
                    break;
                case 190:
                    Word190 = Word190 & ~(one << (aElement & 0x3F));
                    break;
                case 191:
                    Word191 = Word191 & ~(one << (aElement & 0x3F));
                    break;
                // Word192 holds codes 12288 to 12351; code 12345 lands on bit 57, because 12345 -
                // 12288 = 57.
                case 192:
                    Word192 = Word192 & ~(one << (aElement & 0x3F));
                    break;
                case 193:
                    Word193 = Word193 & ~(one << (aElement & 0x3F));
                    break;
                case 194:
                    Word194 = Word194 & ~(one << (aElement & 0x3F));
                    break;
                case 195:
                    Word195 = Word195 & ~(one << (aElement & 0x3F));
                    break;
                case 196:
                    Word196 = Word196 & ~(one << (aElement & 0x3F));
                    break;
                case 197:
                    Word197 = Word197 & ~(one << (aElement & 0x3F));
                    break;
                case 198:
                    Word198 = Word198 & ~(one << (aElement & 0x3F));
                    break;
                case 199:
                    Word199 = Word199 & ~(one << (aElement & 0x3F));
                    break;
                // Word200 holds codes 12800 to 12863; code 12850 lands on bit 50 of this field,
                // which is not the field that the code 200 example in the comment at the top of
                // the switch uses.
                case 200:
                    Word200 = Word200 & ~(one << (aElement & 0x3F));
                    break;
                case 201:
                    Word201 = Word201 & ~(one << (aElement & 0x3F));
                    break;
                case 202:
                    Word202 = Word202 & ~(one << (aElement & 0x3F));
                    break;
                case 203:
                    Word203 = Word203 & ~(one << (aElement & 0x3F));
                    break;
                case 204:
                    Word204 = Word204 & ~(one << (aElement & 0x3F));
                    break;
                case 205:
                    Word205 = Word205 & ~(one << (aElement & 0x3F));
                    break;
                case 206:
                    Word206 = Word206 & ~(one << (aElement & 0x3F));
                    break;
                case 207:
                    Word207 = Word207 & ~(one << (aElement & 0x3F));
                    break;
                case 208:
                    Word208 = Word208 & ~(one << (aElement & 0x3F));
                    break;
                case 209:
                    Word209 = Word209 & ~(one << (aElement & 0x3F));
                    break;
                case 210:
                    Word210 = Word210 & ~(one << (aElement & 0x3F));
                    break;
                case 211:
                    Word211 = Word211 & ~(one << (aElement & 0x3F));
                    break;
                case 212:
                    Word212 = Word212 & ~(one << (aElement & 0x3F));
                    break;
                case 213:
                    Word213 = Word213 & ~(one << (aElement & 0x3F));
                    break;
                case 214:
                    Word214 = Word214 & ~(one << (aElement & 0x3F));
                    break;
                case 215:
                    Word215 = Word215 & ~(one << (aElement & 0x3F));
                    break;
                case 216:
                    Word216 = Word216 & ~(one << (aElement & 0x3F));
                    break;
                case 217:
                    Word217 = Word217 & ~(one << (aElement & 0x3F));
                    break;
                case 218:
                    Word218 = Word218 & ~(one << (aElement & 0x3F));
                    break;
                case 219:
                    Word219 = Word219 & ~(one << (aElement & 0x3F));
                    break;
                case 220:
                    Word220 = Word220 & ~(one << (aElement & 0x3F));
                    break;
                case 221:
                    Word221 = Word221 & ~(one << (aElement & 0x3F));
                    break;
                case 222:
                    Word222 = Word222 & ~(one << (aElement & 0x3F));
                    break;
                case 223:
                    Word223 = Word223 & ~(one << (aElement & 0x3F));
                    break;
                case 224:
                    Word224 = Word224 & ~(one << (aElement & 0x3F));
                    break;
                // Word225 holds codes 14400 to 14463; code 14440 lands on bit 40.
                case 225:
                    Word225 = Word225 & ~(one << (aElement & 0x3F));
                    break;
                case 226:
                    Word226 = Word226 & ~(one << (aElement & 0x3F));
                    break;
                case 227:
                    Word227 = Word227 & ~(one << (aElement & 0x3F));
                    break;
                case 228:
                    Word228 = Word228 & ~(one << (aElement & 0x3F));
                    break;
                case 229:
                    Word229 = Word229 & ~(one << (aElement & 0x3F));
                    break;
                case 230:
                    Word230 = Word230 & ~(one << (aElement & 0x3F));
                    break;
                case 231:
                    Word231 = Word231 & ~(one << (aElement & 0x3F));
                    break;
                case 232:
                    Word232 = Word232 & ~(one << (aElement & 0x3F));
                    break;
                case 233:
                    Word233 = Word233 & ~(one << (aElement & 0x3F));
                    break;
                case 234:
                    Word234 = Word234 & ~(one << (aElement & 0x3F));
                    break;
                case 235:
                    Word235 = Word235 & ~(one << (aElement & 0x3F));
                    break;
                case 236:
                    Word236 = Word236 & ~(one << (aElement & 0x3F));
                    break;
                case 237:
                    Word237 = Word237 & ~(one << (aElement & 0x3F));
                    break;
                case 238:
                    Word238 = Word238 & ~(one << (aElement & 0x3F));
                    break;
                case 239:
                    Word239 = Word239 & ~(one << (aElement & 0x3F));
                    break;
                case 240:
                    Word240 = Word240 & ~(one << (aElement & 0x3F));
                    break;
                case 241:
                    Word241 = Word241 & ~(one << (aElement & 0x3F));
                    break;
                case 242:
                    Word242 = Word242 & ~(one << (aElement & 0x3F));
                    break;
                case 243:
                    Word243 = Word243 & ~(one << (aElement & 0x3F));
                    break;
                case 244:
                    Word244 = Word244 & ~(one << (aElement & 0x3F));
                    break;
                case 245:
                    Word245 = Word245 & ~(one << (aElement & 0x3F));
                    break;
                case 246:
                    Word246 = Word246 & ~(one << (aElement & 0x3F));
                    break;
                case 247:
                    Word247 = Word247 & ~(one << (aElement & 0x3F));
                    break;
                case 248:
                    Word248 = Word248 & ~(one << (aElement & 0x3F));
                    break;
                case 249:
                    Word249 = Word249 & ~(one << (aElement & 0x3F));
                    break;
                // Word250 holds codes 16000 to 16063; code 16001 lands on bit 1, so the mask is
                // ~2, which is 0xFFFFFFFFFFFFFFFD.
                case 250:
                    Word250 = Word250 & ~(one << (aElement & 0x3F));
                    break;
                case 251:
                    Word251 = Word251 & ~(one << (aElement & 0x3F));
                    break;
                case 252:
                    Word252 = Word252 & ~(one << (aElement & 0x3F));
                    break;
                case 253:
                    Word253 = Word253 & ~(one << (aElement & 0x3F));
                    break;
                case 254:
                    Word254 = Word254 & ~(one << (aElement & 0x3F));
                    break;
                // Word255 holds codes 16320 to 16383; code 16383 lands on bit 63.
                case 255:
                    Word255 = Word255 & ~(one << (aElement & 0x3F));
                    break;
                // Word256 holds codes 16384 to 16447; code 16384 is 0x4000, so its quotient is 256
                // and its shift count is 0.
                case 256:
                    Word256 = Word256 & ~(one << (aElement & 0x3F));
                    break;
                case 257:
                    Word257 = Word257 & ~(one << (aElement & 0x3F));
                    break;
                case 258:
                    Word258 = Word258 & ~(one << (aElement & 0x3F));
                    break;
                case 259:
                    Word259 = Word259 & ~(one << (aElement & 0x3F));
                    break;
                case 260:
                    Word260 = Word260 & ~(one << (aElement & 0x3F));
                    break;
                case 261:
                    Word261 = Word261 & ~(one << (aElement & 0x3F));
                    break;
                case 262:
                    Word262 = Word262 & ~(one << (aElement & 0x3F));
                    break;
                case 263:
                    Word263 = Word263 & ~(one << (aElement & 0x3F));
                    break;
                case 264:
                    Word264 = Word264 & ~(one << (aElement & 0x3F));
                    break;
                case 265:
                    Word265 = Word265 & ~(one << (aElement & 0x3F));
                    break;
                case 266:
                    Word266 = Word266 & ~(one << (aElement & 0x3F));
                    break;
                case 267:
                    Word267 = Word267 & ~(one << (aElement & 0x3F));
                    break;
                case 268:
                    Word268 = Word268 & ~(one << (aElement & 0x3F));
                    break;
                case 269:
                    Word269 = Word269 & ~(one << (aElement & 0x3F));
                    break;
                case 270:
                    Word270 = Word270 & ~(one << (aElement & 0x3F));
                    break;
                case 271:
                    Word271 = Word271 & ~(one << (aElement & 0x3F));
                    break;
                case 272:
                    Word272 = Word272 & ~(one << (aElement & 0x3F));
                    break;
                case 273:
                    Word273 = Word273 & ~(one << (aElement & 0x3F));
                    break;
                case 274:
                    Word274 = Word274 & ~(one << (aElement & 0x3F));
                    break;
                case 275:
                    Word275 = Word275 & ~(one << (aElement & 0x3F));
                    break;
                case 276:
                    Word276 = Word276 & ~(one << (aElement & 0x3F));
                    break;
                case 277:
                    Word277 = Word277 & ~(one << (aElement & 0x3F));
                    break;
                case 278:
                    Word278 = Word278 & ~(one << (aElement & 0x3F));
                    break;
                case 279:
                    Word279 = Word279 & ~(one << (aElement & 0x3F));
                    break;
                case 280:
                    Word280 = Word280 & ~(one << (aElement & 0x3F));
                    break;
                case 281:
                    Word281 = Word281 & ~(one << (aElement & 0x3F));
                    break;
                case 282:
                    Word282 = Word282 & ~(one << (aElement & 0x3F));
                    break;
                case 283:
                    Word283 = Word283 & ~(one << (aElement & 0x3F));
                    break;
                case 284:
                    Word284 = Word284 & ~(one << (aElement & 0x3F));
                    break;
                case 285:
                    Word285 = Word285 & ~(one << (aElement & 0x3F));
                    break;
                case 286:
                    Word286 = Word286 & ~(one << (aElement & 0x3F));
                    break;
                case 287:
                    Word287 = Word287 & ~(one << (aElement & 0x3F));
                    break;
                case 288:
                    Word288 = Word288 & ~(one << (aElement & 0x3F));
                    break;
                case 289:
                    Word289 = Word289 & ~(one << (aElement & 0x3F));
                    break;
                case 290:
                    Word290 = Word290 & ~(one << (aElement & 0x3F));
                    break;
                case 291:
                    Word291 = Word291 & ~(one << (aElement & 0x3F));
                    break;
                case 292:
                    Word292 = Word292 & ~(one << (aElement & 0x3F));
                    break;
                case 293:
                    Word293 = Word293 & ~(one << (aElement & 0x3F));
                    break;
                case 294:
                    Word294 = Word294 & ~(one << (aElement & 0x3F));
                    break;
                case 295:
                    Word295 = Word295 & ~(one << (aElement & 0x3F));
                    break;
                case 296:
                    Word296 = Word296 & ~(one << (aElement & 0x3F));
                    break;
                case 297:
                    Word297 = Word297 & ~(one << (aElement & 0x3F));
                    break;
                case 298:
                    Word298 = Word298 & ~(one << (aElement & 0x3F));
                    break;
                case 299:
                    Word299 = Word299 & ~(one << (aElement & 0x3F));
                    break;
                // Word300 holds codes 19200 to 19263; code 19230 lands on bit 30.
                case 300:
                    Word300 = Word300 & ~(one << (aElement & 0x3F));
                    break;
                case 301:
                    Word301 = Word301 & ~(one << (aElement & 0x3F));
                    break;
                case 302:
                    Word302 = Word302 & ~(one << (aElement & 0x3F));
                    break;
                case 303:
                    Word303 = Word303 & ~(one << (aElement & 0x3F));
                    break;
                case 304:
                    Word304 = Word304 & ~(one << (aElement & 0x3F));
                    break;
                case 305:
                    Word305 = Word305 & ~(one << (aElement & 0x3F));
                    break;
                case 306:
                    Word306 = Word306 & ~(one << (aElement & 0x3F));
                    break;
                case 307:
                    Word307 = Word307 & ~(one << (aElement & 0x3F));
                    break;
                case 308:
                    Word308 = Word308 & ~(one << (aElement & 0x3F));
                    break;
                case 309:
                    Word309 = Word309 & ~(one << (aElement & 0x3F));
                    break;
                case 310:
                    Word310 = Word310 & ~(one << (aElement & 0x3F));
                    break;
                case 311:
                    Word311 = Word311 & ~(one << (aElement & 0x3F));
                    break;
                case 312:
                    Word312 = Word312 & ~(one << (aElement & 0x3F));
                    break;
                case 313:
                    Word313 = Word313 & ~(one << (aElement & 0x3F));
                    break;
                case 314:
                    Word314 = Word314 & ~(one << (aElement & 0x3F));
                    break;
                case 315:
                    Word315 = Word315 & ~(one << (aElement & 0x3F));
                    break;
                case 316:
                    Word316 = Word316 & ~(one << (aElement & 0x3F));
                    break;
                case 317:
                    Word317 = Word317 & ~(one << (aElement & 0x3F));
                    break;
                case 318:
                    Word318 = Word318 & ~(one << (aElement & 0x3F));
                    break;
                case 319:
                    Word319 = Word319 & ~(one << (aElement & 0x3F));
                    break;
                // Word320 holds codes 20480 to 20543; code 20500 lands on bit 20.
                case 320:
                    Word320 = Word320 & ~(one << (aElement & 0x3F));
                    break;
                case 321:
                    Word321 = Word321 & ~(one << (aElement & 0x3F));
                    break;
                case 322:
                    Word322 = Word322 & ~(one << (aElement & 0x3F));
                    break;
                case 323:
                    Word323 = Word323 & ~(one << (aElement & 0x3F));
                    break;
                case 324:
                    Word324 = Word324 & ~(one << (aElement & 0x3F));
                    break;
                case 325:
                    Word325 = Word325 & ~(one << (aElement & 0x3F));
                    break;
                case 326:
                    Word326 = Word326 & ~(one << (aElement & 0x3F));
                    break;
                case 327:
                    Word327 = Word327 & ~(one << (aElement & 0x3F));
                    break;
                case 328:
                    Word328 = Word328 & ~(one << (aElement & 0x3F));
                    break;
                case 329:
                    Word329 = Word329 & ~(one << (aElement & 0x3F));
                    break;
                case 330:
                    Word330 = Word330 & ~(one << (aElement & 0x3F));
                    break;
                case 331:
                    Word331 = Word331 & ~(one << (aElement & 0x3F));
                    break;
                case 332:
                    Word332 = Word332 & ~(one << (aElement & 0x3F));
                    break;
                case 333:
                    Word333 = Word333 & ~(one << (aElement & 0x3F));
                    break;
                case 334:
                    Word334 = Word334 & ~(one << (aElement & 0x3F));
                    break;
                case 335:
                    Word335 = Word335 & ~(one << (aElement & 0x3F));
                    break;
                case 336:
                    Word336 = Word336 & ~(one << (aElement & 0x3F));
                    break;
                case 337:
                    Word337 = Word337 & ~(one << (aElement & 0x3F));
                    break;
                case 338:
                    Word338 = Word338 & ~(one << (aElement & 0x3F));
                    break;
                case 339:
                    Word339 = Word339 & ~(one << (aElement & 0x3F));
                    break;
                case 340:
                    Word340 = Word340 & ~(one << (aElement & 0x3F));
                    break;
                case 341:
                    Word341 = Word341 & ~(one << (aElement & 0x3F));
                    break;
                case 342:
                    Word342 = Word342 & ~(one << (aElement & 0x3F));
                    break;
                case 343:
                    Word343 = Word343 & ~(one << (aElement & 0x3F));
                    break;
                case 344:
                    Word344 = Word344 & ~(one << (aElement & 0x3F));
                    break;
                case 345:
                    Word345 = Word345 & ~(one << (aElement & 0x3F));
                    break;
                case 346:
                    Word346 = Word346 & ~(one << (aElement & 0x3F));
                    break;
                case 347:
                    Word347 = Word347 & ~(one << (aElement & 0x3F));
                    break;
                case 348:
                    Word348 = Word348 & ~(one << (aElement & 0x3F));
                    break;
                case 349:
                    Word349 = Word349 & ~(one << (aElement & 0x3F));
                    break;
                // Word350 holds codes 22400 to 22463; code 22450 lands on bit 50.
                case 350:
                    Word350 = Word350 & ~(one << (aElement & 0x3F));
                    break;
                case 351:
                    Word351 = Word351 & ~(one << (aElement & 0x3F));
                    break;
                case 352:
                    Word352 = Word352 & ~(one << (aElement & 0x3F));
                    break;
                case 353:
                    Word353 = Word353 & ~(one << (aElement & 0x3F));
                    break;
                case 354:
                    Word354 = Word354 & ~(one << (aElement & 0x3F));
                    break;
                case 355:
                    Word355 = Word355 & ~(one << (aElement & 0x3F));
                    break;
                case 356:
                    Word356 = Word356 & ~(one << (aElement & 0x3F));
                    break;
                case 357:
                    Word357 = Word357 & ~(one << (aElement & 0x3F));
                    break;
                case 358:
                    Word358 = Word358 & ~(one << (aElement & 0x3F));
                    break;
                case 359:
                    Word359 = Word359 & ~(one << (aElement & 0x3F));
                    break;
                case 360:
                    Word360 = Word360 & ~(one << (aElement & 0x3F));
                    break;
                case 361:
                    Word361 = Word361 & ~(one << (aElement & 0x3F));
                    break;
                case 362:
                    Word362 = Word362 & ~(one << (aElement & 0x3F));
                    break;
                case 363:
                    Word363 = Word363 & ~(one << (aElement & 0x3F));
                    break;
                case 364:
                    Word364 = Word364 & ~(one << (aElement & 0x3F));
                    break;
                case 365:
                    Word365 = Word365 & ~(one << (aElement & 0x3F));
                    break;
                case 366:
                    Word366 = Word366 & ~(one << (aElement & 0x3F));
                    break;
                case 367:
                    Word367 = Word367 & ~(one << (aElement & 0x3F));
                    break;
                case 368:
                    Word368 = Word368 & ~(one << (aElement & 0x3F));
                    break;
                case 369:
                    Word369 = Word369 & ~(one << (aElement & 0x3F));
                    break;
                case 370:
                    Word370 = Word370 & ~(one << (aElement & 0x3F));
                    break;
                case 371:
                    Word371 = Word371 & ~(one << (aElement & 0x3F));
                    break;
                case 372:
                    Word372 = Word372 & ~(one << (aElement & 0x3F));
                    break;
                case 373:
                    Word373 = Word373 & ~(one << (aElement & 0x3F));
                    break;
                case 374:
                    Word374 = Word374 & ~(one << (aElement & 0x3F));
                    break;
                case 375:
                    Word375 = Word375 & ~(one << (aElement & 0x3F));
                    break;
                case 376:
                    Word376 = Word376 & ~(one << (aElement & 0x3F));
                    break;
                case 377:
                    Word377 = Word377 & ~(one << (aElement & 0x3F));
                    break;
                case 378:
                    Word378 = Word378 & ~(one << (aElement & 0x3F));
                    break;
                case 379:
                    Word379 = Word379 & ~(one << (aElement & 0x3F));
                    break;
                case 380:
                    Word380 = Word380 & ~(one << (aElement & 0x3F));
                    break;
                case 381:
                    Word381 = Word381 & ~(one << (aElement & 0x3F));
                    break;
                case 382:
                    Word382 = Word382 & ~(one << (aElement & 0x3F));
                    break;
                case 383:
                    Word383 = Word383 & ~(one << (aElement & 0x3F));
                    break;
                // Word384 holds codes 24576 to 24639; code 24600 lands on bit 24.
                case 384:
                    Word384 = Word384 & ~(one << (aElement & 0x3F));
                    break;
                case 385:
                    Word385 = Word385 & ~(one << (aElement & 0x3F));
                    break;
                case 386:
                    Word386 = Word386 & ~(one << (aElement & 0x3F));
                    break;
                case 387:
                    Word387 = Word387 & ~(one << (aElement & 0x3F));
                    break;
                case 388:
                    Word388 = Word388 & ~(one << (aElement & 0x3F));
                    break;
                case 389:
                    Word389 = Word389 & ~(one << (aElement & 0x3F));
                    break;
                case 390:
                    Word390 = Word390 & ~(one << (aElement & 0x3F));
                    break;
                case 391:
                    Word391 = Word391 & ~(one << (aElement & 0x3F));
                    break;
                case 392:
                    Word392 = Word392 & ~(one << (aElement & 0x3F));
                    break;
                case 393:
                    Word393 = Word393 & ~(one << (aElement & 0x3F));
                    break;
                case 394:
                    Word394 = Word394 & ~(one << (aElement & 0x3F));
                    break;
                case 395:
                    Word395 = Word395 & ~(one << (aElement & 0x3F));
                    break;
                case 396:
                    Word396 = Word396 & ~(one << (aElement & 0x3F));
                    break;
                case 397:
                    Word397 = Word397 & ~(one << (aElement & 0x3F));
                    break;
                case 398:
                    Word398 = Word398 & ~(one << (aElement & 0x3F));
                    break;
                case 399:
                    Word399 = Word399 & ~(one << (aElement & 0x3F));
                    break;
                // Word400 holds codes 25600 to 25663; code 25663 lands on bit 63, so the mask is
                // 0x7FFFFFFFFFFFFFFF.
                case 400:
                    Word400 = Word400 & ~(one << (aElement & 0x3F));
                    break;
                case 401:
                    Word401 = Word401 & ~(one << (aElement & 0x3F));
                    break;
                case 402:
                    Word402 = Word402 & ~(one << (aElement & 0x3F));
                    break;
                case 403:
                    Word403 = Word403 & ~(one << (aElement & 0x3F));
                    break;
                case 404:
                    Word404 = Word404 & ~(one << (aElement & 0x3F));
                    break;
                case 405:
                    Word405 = Word405 & ~(one << (aElement & 0x3F));
                    break;
                case 406:
                    Word406 = Word406 & ~(one << (aElement & 0x3F));
                    break;
                case 407:
                    Word407 = Word407 & ~(one << (aElement & 0x3F));
                    break;
                case 408:
                    Word408 = Word408 & ~(one << (aElement & 0x3F));
                    break;
                case 409:
                    Word409 = Word409 & ~(one << (aElement & 0x3F));
                    break;
                case 410:
                    Word410 = Word410 & ~(one << (aElement & 0x3F));
                    break;
                case 411:
                    Word411 = Word411 & ~(one << (aElement & 0x3F));
                    break;
                case 412:
                    Word412 = Word412 & ~(one << (aElement & 0x3F));
                    break;
                case 413:
                    Word413 = Word413 & ~(one << (aElement & 0x3F));
                    break;
                case 414:
                    Word414 = Word414 & ~(one << (aElement & 0x3F));
                    break;
                case 415:
                    Word415 = Word415 & ~(one << (aElement & 0x3F));
                    break;
                case 416:
                    Word416 = Word416 & ~(one << (aElement & 0x3F));
                    break;
                case 417:
                    Word417 = Word417 & ~(one << (aElement & 0x3F));
                    break;
                case 418:
                    Word418 = Word418 & ~(one << (aElement & 0x3F));
                    break;
                case 419:
                    Word419 = Word419 & ~(one << (aElement & 0x3F));
                    break;
                case 420:
                    Word420 = Word420 & ~(one << (aElement & 0x3F));
                    break;
                case 421:
                    Word421 = Word421 & ~(one << (aElement & 0x3F));
                    break;
                case 422:
                    Word422 = Word422 & ~(one << (aElement & 0x3F));
                    break;
                case 423:
                    Word423 = Word423 & ~(one << (aElement & 0x3F));
                    break;
                case 424:
                    Word424 = Word424 & ~(one << (aElement & 0x3F));
                    break;
                case 425:
                    Word425 = Word425 & ~(one << (aElement & 0x3F));
                    break;
                case 426:
                    Word426 = Word426 & ~(one << (aElement & 0x3F));
                    break;
                case 427:
                    Word427 = Word427 & ~(one << (aElement & 0x3F));
                    break;
                case 428:
                    Word428 = Word428 & ~(one << (aElement & 0x3F));
                    break;
                case 429:
                    Word429 = Word429 & ~(one << (aElement & 0x3F));
                    break;
                case 430:
                    Word430 = Word430 & ~(one << (aElement & 0x3F));
                    break;
                case 431:
                    Word431 = Word431 & ~(one << (aElement & 0x3F));
                    break;
                case 432:
                    Word432 = Word432 & ~(one << (aElement & 0x3F));
                    break;
                case 433:
                    Word433 = Word433 & ~(one << (aElement & 0x3F));
                    break;
                case 434:
                    Word434 = Word434 & ~(one << (aElement & 0x3F));
                    break;
                case 435:
                    Word435 = Word435 & ~(one << (aElement & 0x3F));
                    break;
                case 436:
                    Word436 = Word436 & ~(one << (aElement & 0x3F));
                    break;
                case 437:
                    Word437 = Word437 & ~(one << (aElement & 0x3F));
                    break;
                case 438:
                    Word438 = Word438 & ~(one << (aElement & 0x3F));
                    break;
                case 439:
                    Word439 = Word439 & ~(one << (aElement & 0x3F));
                    break;
                case 440:
                    Word440 = Word440 & ~(one << (aElement & 0x3F));
                    break;
                case 441:
                    Word441 = Word441 & ~(one << (aElement & 0x3F));
                    break;
                case 442:
                    Word442 = Word442 & ~(one << (aElement & 0x3F));
                    break;
                case 443:
                    Word443 = Word443 & ~(one << (aElement & 0x3F));
                    break;
                case 444:
                    Word444 = Word444 & ~(one << (aElement & 0x3F));
                    break;
                case 445:
                    Word445 = Word445 & ~(one << (aElement & 0x3F));
                    break;
                case 446:
                    Word446 = Word446 & ~(one << (aElement & 0x3F));
                    break;
                case 447:
                    Word447 = Word447 & ~(one << (aElement & 0x3F));
                    break;
                // Word448 holds codes 28672 to 28735; code 28700 lands on bit 28.
                case 448:
                    Word448 = Word448 & ~(one << (aElement & 0x3F));
                    break;
                case 449:
                    Word449 = Word449 & ~(one << (aElement & 0x3F));
                    break;
                // Word450 holds codes 28800 to 28863; code 28810 lands on bit 10.
                case 450:
                    Word450 = Word450 & ~(one << (aElement & 0x3F));
                    break;
                case 451:
                    Word451 = Word451 & ~(one << (aElement & 0x3F));
                    break;
                case 452:
                    Word452 = Word452 & ~(one << (aElement & 0x3F));
                    break;
                case 453:
                    Word453 = Word453 & ~(one << (aElement & 0x3F));
                    break;
                case 454:
                    Word454 = Word454 & ~(one << (aElement & 0x3F));
                    break;
                case 455:
                    Word455 = Word455 & ~(one << (aElement & 0x3F));
                    break;
                case 456:
                    Word456 = Word456 & ~(one << (aElement & 0x3F));
                    break;
                case 457:
                    Word457 = Word457 & ~(one << (aElement & 0x3F));
                    break;
                case 458:
                    Word458 = Word458 & ~(one << (aElement & 0x3F));
                    break;
                case 459:
                    Word459 = Word459 & ~(one << (aElement & 0x3F));
                    break;
                case 460:
                    Word460 = Word460 & ~(one << (aElement & 0x3F));
                    break;
                case 461:
                    Word461 = Word461 & ~(one << (aElement & 0x3F));
                    break;
                case 462:
                    Word462 = Word462 & ~(one << (aElement & 0x3F));
                    break;
                case 463:
                    Word463 = Word463 & ~(one << (aElement & 0x3F));
                    break;
                case 464:
                    Word464 = Word464 & ~(one << (aElement & 0x3F));
                    break;
                case 465:
                    Word465 = Word465 & ~(one << (aElement & 0x3F));
                    break;
                case 466:
                    Word466 = Word466 & ~(one << (aElement & 0x3F));
                    break;
                case 467:
                    Word467 = Word467 & ~(one << (aElement & 0x3F));
                    break;
                case 468:
                    Word468 = Word468 & ~(one << (aElement & 0x3F));
                    break;
                case 469:
                    Word469 = Word469 & ~(one << (aElement & 0x3F));
                    break;
                case 470:
                    Word470 = Word470 & ~(one << (aElement & 0x3F));
                    break;
                case 471:
                    Word471 = Word471 & ~(one << (aElement & 0x3F));
                    break;
                case 472:
                    Word472 = Word472 & ~(one << (aElement & 0x3F));
                    break;
                case 473:
                    Word473 = Word473 & ~(one << (aElement & 0x3F));
                    break;
                case 474:
                    Word474 = Word474 & ~(one << (aElement & 0x3F));
                    break;
                case 475:
                    Word475 = Word475 & ~(one << (aElement & 0x3F));
                    break;
                case 476:
                    Word476 = Word476 & ~(one << (aElement & 0x3F));
                    break;
                case 477:
                    Word477 = Word477 & ~(one << (aElement & 0x3F));
                    break;
                case 478:
                    Word478 = Word478 & ~(one << (aElement & 0x3F));
                    break;
                case 479:
                    Word479 = Word479 & ~(one << (aElement & 0x3F));
                    break;
                case 480:
                    Word480 = Word480 & ~(one << (aElement & 0x3F));
                    break;
                case 481:
                    Word481 = Word481 & ~(one << (aElement & 0x3F));
                    break;
                case 482:
                    Word482 = Word482 & ~(one << (aElement & 0x3F));
                    break;
                case 483:
                    Word483 = Word483 & ~(one << (aElement & 0x3F));
                    break;
                case 484:
                    Word484 = Word484 & ~(one << (aElement & 0x3F));
                    break;
                case 485:
                    Word485 = Word485 & ~(one << (aElement & 0x3F));
                    break;
                case 486:
                    Word486 = Word486 & ~(one << (aElement & 0x3F));
                    break;
                case 487:
                    Word487 = Word487 & ~(one << (aElement & 0x3F));
                    break;
                case 488:
                    Word488 = Word488 & ~(one << (aElement & 0x3F));
                    break;
                case 489:
                    Word489 = Word489 & ~(one << (aElement & 0x3F));
                    break;
                case 490:
                    Word490 = Word490 & ~(one << (aElement & 0x3F));
                    break;
                case 491:
                    Word491 = Word491 & ~(one << (aElement & 0x3F));
                    break;
                case 492:
                    Word492 = Word492 & ~(one << (aElement & 0x3F));
                    break;
                case 493:
                    Word493 = Word493 & ~(one << (aElement & 0x3F));
                    break;
                case 494:
                    Word494 = Word494 & ~(one << (aElement & 0x3F));
                    break;
                case 495:
                    Word495 = Word495 & ~(one << (aElement & 0x3F));
                    break;
                case 496:
                    Word496 = Word496 & ~(one << (aElement & 0x3F));
                    break;
                case 497:
                    Word497 = Word497 & ~(one << (aElement & 0x3F));
                    break;
                case 498:
                    Word498 = Word498 & ~(one << (aElement & 0x3F));
                    break;
                case 499:
                    Word499 = Word499 & ~(one << (aElement & 0x3F));
                    break;
                // Word500 holds codes 32000 to 32063; code 32050 lands on bit 50.
                case 500:
                    Word500 = Word500 & ~(one << (aElement & 0x3F));
                    break;
                case 501:
                    Word501 = Word501 & ~(one << (aElement & 0x3F));
                    break;
                case 502:
                    Word502 = Word502 & ~(one << (aElement & 0x3F));
                    break;
                case 503:
                    Word503 = Word503 & ~(one << (aElement & 0x3F));
                    break;
                case 504:
                    Word504 = Word504 & ~(one << (aElement & 0x3F));
                    break;
                case 505:
                    Word505 = Word505 & ~(one << (aElement & 0x3F));
                    break;
                case 506:
                    Word506 = Word506 & ~(one << (aElement & 0x3F));
                    break;
                case 507:
                    Word507 = Word507 & ~(one << (aElement & 0x3F));
                    break;
                case 508:
                    Word508 = Word508 & ~(one << (aElement & 0x3F));
                    break;
                case 509:
                    Word509 = Word509 & ~(one << (aElement & 0x3F));
                    break;
                case 510:
                    Word510 = Word510 & ~(one << (aElement & 0x3F));
                    break;
                // Word511 holds codes 32704 to 32767; code 32767 lands on bit 63 and is the last
                // code in the lower half of the set.
                case 511:
                    Word511 = Word511 & ~(one << (aElement & 0x3F));
                    break;
                // Word512 holds codes 32768 to 32831 and begins the upper half: fields 512 to 1023
                // cover codes 32768 to 65535. Code 32768 clears bit 0 here.
                case 512:
                    Word512 = Word512 & ~(one << (aElement & 0x3F));
                    break;
                case 513:
                    Word513 = Word513 & ~(one << (aElement & 0x3F));
                    break;
                case 514:
                    Word514 = Word514 & ~(one << (aElement & 0x3F));
                    break;
                case 515:
                    Word515 = Word515 & ~(one << (aElement & 0x3F));
                    break;
                case 516:
                    Word516 = Word516 & ~(one << (aElement & 0x3F));
                    break;
                case 517:
                    Word517 = Word517 & ~(one << (aElement & 0x3F));
                    break;
                case 518:
                    Word518 = Word518 & ~(one << (aElement & 0x3F));
                    break;
                case 519:
                    Word519 = Word519 & ~(one << (aElement & 0x3F));
                    break;
                case 520:
                    Word520 = Word520 & ~(one << (aElement & 0x3F));
                    break;
                case 521:
                    Word521 = Word521 & ~(one << (aElement & 0x3F));
                    break;
                case 522:
                    Word522 = Word522 & ~(one << (aElement & 0x3F));
                    break;
                case 523:
                    Word523 = Word523 & ~(one << (aElement & 0x3F));
                    break;
                case 524:
                    Word524 = Word524 & ~(one << (aElement & 0x3F));
                    break;
                case 525:
                    Word525 = Word525 & ~(one << (aElement & 0x3F));
                    break;
                case 526:
                    Word526 = Word526 & ~(one << (aElement & 0x3F));
                    break;
                case 527:
                    Word527 = Word527 & ~(one << (aElement & 0x3F));
                    break;
                case 528:
                    Word528 = Word528 & ~(one << (aElement & 0x3F));
                    break;
                case 529:
                    Word529 = Word529 & ~(one << (aElement & 0x3F));
                    break;
                case 530:
                    Word530 = Word530 & ~(one << (aElement & 0x3F));
                    break;
                case 531:
                    Word531 = Word531 & ~(one << (aElement & 0x3F));
                    break;
                case 532:
                    Word532 = Word532 & ~(one << (aElement & 0x3F));
                    break;
                case 533:
                    Word533 = Word533 & ~(one << (aElement & 0x3F));
                    break;
                case 534:
                    Word534 = Word534 & ~(one << (aElement & 0x3F));
                    break;
                case 535:
                    Word535 = Word535 & ~(one << (aElement & 0x3F));
                    break;
                case 536:
                    Word536 = Word536 & ~(one << (aElement & 0x3F));
                    break;
                case 537:
                    Word537 = Word537 & ~(one << (aElement & 0x3F));
                    break;
                case 538:
                    Word538 = Word538 & ~(one << (aElement & 0x3F));
                    break;
                case 539:
                    Word539 = Word539 & ~(one << (aElement & 0x3F));
                    break;
                case 540:
                    Word540 = Word540 & ~(one << (aElement & 0x3F));
                    break;
                case 541:
                    Word541 = Word541 & ~(one << (aElement & 0x3F));
                    break;
                case 542:
                    Word542 = Word542 & ~(one << (aElement & 0x3F));
                    break;
                case 543:
                    Word543 = Word543 & ~(one << (aElement & 0x3F));
                    break;
                case 544:
                    Word544 = Word544 & ~(one << (aElement & 0x3F));
                    break;
                case 545:
                    Word545 = Word545 & ~(one << (aElement & 0x3F));
                    break;
                case 546:
                    Word546 = Word546 & ~(one << (aElement & 0x3F));
                    break;
                case 547:
                    Word547 = Word547 & ~(one << (aElement & 0x3F));
                    break;
                case 548:
                    Word548 = Word548 & ~(one << (aElement & 0x3F));
                    break;
                case 549:
                    Word549 = Word549 & ~(one << (aElement & 0x3F));
                    break;
                // Word550 holds codes 35200 to 35263; code 35250 lands on bit 50.
                case 550:
                    Word550 = Word550 & ~(one << (aElement & 0x3F));
                    break;
                case 551:
                    Word551 = Word551 & ~(one << (aElement & 0x3F));
                    break;
                case 552:
                    Word552 = Word552 & ~(one << (aElement & 0x3F));
                    break;
                case 553:
                    Word553 = Word553 & ~(one << (aElement & 0x3F));
                    break;
                case 554:
                    Word554 = Word554 & ~(one << (aElement & 0x3F));
                    break;
                case 555:
                    Word555 = Word555 & ~(one << (aElement & 0x3F));
                    break;
                case 556:
                    Word556 = Word556 & ~(one << (aElement & 0x3F));
                    break;
                case 557:
                    Word557 = Word557 & ~(one << (aElement & 0x3F));
                    break;
                case 558:
                    Word558 = Word558 & ~(one << (aElement & 0x3F));
                    break;
                case 559:
                    Word559 = Word559 & ~(one << (aElement & 0x3F));
                    break;
                case 560:
                    Word560 = Word560 & ~(one << (aElement & 0x3F));
                    break;
                case 561:
                    Word561 = Word561 & ~(one << (aElement & 0x3F));
                    break;
                case 562:
                    Word562 = Word562 & ~(one << (aElement & 0x3F));
                    break;
                case 563:
                    Word563 = Word563 & ~(one << (aElement & 0x3F));
                    break;
                case 564:
                    Word564 = Word564 & ~(one << (aElement & 0x3F));
                    break;
                case 565:
                    Word565 = Word565 & ~(one << (aElement & 0x3F));
                    break;
                case 566:
                    Word566 = Word566 & ~(one << (aElement & 0x3F));
                    break;
                case 567:
                    Word567 = Word567 & ~(one << (aElement & 0x3F));
                    break;
                case 568:
                    Word568 = Word568 & ~(one << (aElement & 0x3F));
                    break;
                case 569:
                    Word569 = Word569 & ~(one << (aElement & 0x3F));
                    break;
                case 570:
                    Word570 = Word570 & ~(one << (aElement & 0x3F));
                    break;
                case 571:
                    Word571 = Word571 & ~(one << (aElement & 0x3F));
                    break;
                case 572:
                    Word572 = Word572 & ~(one << (aElement & 0x3F));
                    break;
                case 573:
                    Word573 = Word573 & ~(one << (aElement & 0x3F));
                    break;
                case 574:
                    Word574 = Word574 & ~(one << (aElement & 0x3F));
                    break;
                case 575:
                    Word575 = Word575 & ~(one << (aElement & 0x3F));
                    break;
                // Word576 holds codes 36864 to 36927; code 36900 lands on bit 36.
                case 576:
                    Word576 = Word576 & ~(one << (aElement & 0x3F));
                    break;
                case 577:
                    Word577 = Word577 & ~(one << (aElement & 0x3F));
                    break;
                case 578:
                    Word578 = Word578 & ~(one << (aElement & 0x3F));
                    break;
                case 579:
                    Word579 = Word579 & ~(one << (aElement & 0x3F));
                    break;
                case 580:
                    Word580 = Word580 & ~(one << (aElement & 0x3F));
                    break;
                case 581:
                    Word581 = Word581 & ~(one << (aElement & 0x3F));
                    break;
                case 582:
                    Word582 = Word582 & ~(one << (aElement & 0x3F));
                    break;
                case 583:
                    Word583 = Word583 & ~(one << (aElement & 0x3F));
                    break;
                case 584:
                    Word584 = Word584 & ~(one << (aElement & 0x3F));
                    break;
                case 585:
                    Word585 = Word585 & ~(one << (aElement & 0x3F));
                    break;
                case 586:
                    Word586 = Word586 & ~(one << (aElement & 0x3F));
                    break;
                case 587:
                    Word587 = Word587 & ~(one << (aElement & 0x3F));
                    break;
                case 588:
                    Word588 = Word588 & ~(one << (aElement & 0x3F));
                    break;
                case 589:
                    Word589 = Word589 & ~(one << (aElement & 0x3F));
                    break;
                case 590:
                    Word590 = Word590 & ~(one << (aElement & 0x3F));
                    break;
                case 591:
                    Word591 = Word591 & ~(one << (aElement & 0x3F));
                    break;
                case 592:
                    Word592 = Word592 & ~(one << (aElement & 0x3F));
                    break;
                case 593:
                    Word593 = Word593 & ~(one << (aElement & 0x3F));
                    break;
                case 594:
                    Word594 = Word594 & ~(one << (aElement & 0x3F));
                    break;
                case 595:
                    Word595 = Word595 & ~(one << (aElement & 0x3F));
                    break;
                case 596:
                    Word596 = Word596 & ~(one << (aElement & 0x3F));
                    break;
                case 597:
                    Word597 = Word597 & ~(one << (aElement & 0x3F));
                    break;
                case 598:
                    Word598 = Word598 & ~(one << (aElement & 0x3F));
                    break;
                case 599:
                    Word599 = Word599 & ~(one << (aElement & 0x3F));
                    break;
                // Word600 holds codes 38400 to 38463; code 38440 lands on bit 40.
                case 600:
                    Word600 = Word600 & ~(one << (aElement & 0x3F));
                    break;
                case 601:
                    Word601 = Word601 & ~(one << (aElement & 0x3F));
                    break;
                case 602:
                    Word602 = Word602 & ~(one << (aElement & 0x3F));
                    break;
                case 603:
                    Word603 = Word603 & ~(one << (aElement & 0x3F));
                    break;
                case 604:
                    Word604 = Word604 & ~(one << (aElement & 0x3F));
                    break;
                case 605:
                    Word605 = Word605 & ~(one << (aElement & 0x3F));
                    break;
                case 606:
                    Word606 = Word606 & ~(one << (aElement & 0x3F));
                    break;
                case 607:
                    Word607 = Word607 & ~(one << (aElement & 0x3F));
                    break;
                case 608:
                    Word608 = Word608 & ~(one << (aElement & 0x3F));
                    break;
                case 609:
                    Word609 = Word609 & ~(one << (aElement & 0x3F));
                    break;
                case 610:
                    Word610 = Word610 & ~(one << (aElement & 0x3F));
                    break;
                case 611:
                    Word611 = Word611 & ~(one << (aElement & 0x3F));
                    break;
                case 612:
                    Word612 = Word612 & ~(one << (aElement & 0x3F));
                    break;
                case 613:
                    Word613 = Word613 & ~(one << (aElement & 0x3F));
                    break;
                case 614:
                    Word614 = Word614 & ~(one << (aElement & 0x3F));
                    break;
                case 615:
                    Word615 = Word615 & ~(one << (aElement & 0x3F));
                    break;
                case 616:
                    Word616 = Word616 & ~(one << (aElement & 0x3F));
                    break;
                case 617:
                    Word617 = Word617 & ~(one << (aElement & 0x3F));
                    break;
                case 618:
                    Word618 = Word618 & ~(one << (aElement & 0x3F));
                    break;
                case 619:
                    Word619 = Word619 & ~(one << (aElement & 0x3F));
                    break;
                case 620:
                    Word620 = Word620 & ~(one << (aElement & 0x3F));
                    break;
                case 621:
                    Word621 = Word621 & ~(one << (aElement & 0x3F));
                    break;
                case 622:
                    Word622 = Word622 & ~(one << (aElement & 0x3F));
                    break;
                case 623:
                    Word623 = Word623 & ~(one << (aElement & 0x3F));
                    break;
                case 624:
                    Word624 = Word624 & ~(one << (aElement & 0x3F));
                    break;
                case 625:
                    Word625 = Word625 & ~(one << (aElement & 0x3F));
                    break;
                case 626:
                    Word626 = Word626 & ~(one << (aElement & 0x3F));
                    break;
                case 627:
                    Word627 = Word627 & ~(one << (aElement & 0x3F));
                    break;
                case 628:
                    Word628 = Word628 & ~(one << (aElement & 0x3F));
                    break;
                case 629:
                    Word629 = Word629 & ~(one << (aElement & 0x3F));
                    break;
                case 630:
                    Word630 = Word630 & ~(one << (aElement & 0x3F));
                    break;
                case 631:
                    Word631 = Word631 & ~(one << (aElement & 0x3F));
                    break;
                case 632:
                    Word632 = Word632 & ~(one << (aElement & 0x3F));
                    break;
                case 633:
                    Word633 = Word633 & ~(one << (aElement & 0x3F));
                    break;
                case 634:
                    Word634 = Word634 & ~(one << (aElement & 0x3F));
                    break;
                case 635:
                    Word635 = Word635 & ~(one << (aElement & 0x3F));
                    break;
                case 636:
                    Word636 = Word636 & ~(one << (aElement & 0x3F));
                    break;
                case 637:
                    Word637 = Word637 & ~(one << (aElement & 0x3F));
                    break;
                case 638:
                    Word638 = Word638 & ~(one << (aElement & 0x3F));
                    break;
                case 639:
                    Word639 = Word639 & ~(one << (aElement & 0x3F));
                    break;
                // Word640 holds codes 40960 to 41023; code 41000 lands on bit 40.
                case 640:
                    Word640 = Word640 & ~(one << (aElement & 0x3F));
                    break;
                case 641:
                    Word641 = Word641 & ~(one << (aElement & 0x3F));
                    break;
                case 642:
                    Word642 = Word642 & ~(one << (aElement & 0x3F));
                    break;
                case 643:
                    Word643 = Word643 & ~(one << (aElement & 0x3F));
                    break;
                case 644:
                    Word644 = Word644 & ~(one << (aElement & 0x3F));
                    break;
                case 645:
                    Word645 = Word645 & ~(one << (aElement & 0x3F));
                    break;
                case 646:
                    Word646 = Word646 & ~(one << (aElement & 0x3F));
                    break;
                case 647:
                    Word647 = Word647 & ~(one << (aElement & 0x3F));
                    break;
                case 648:
                    Word648 = Word648 & ~(one << (aElement & 0x3F));
                    break;
                case 649:
                    Word649 = Word649 & ~(one << (aElement & 0x3F));
                    break;
                // Word650 holds codes 41600 to 41663; code 41616 lands on bit 16, so the mask is
                // ~0x10000.
                case 650:
                    Word650 = Word650 & ~(one << (aElement & 0x3F));
                    break;
                case 651:
                    Word651 = Word651 & ~(one << (aElement & 0x3F));
                    break;
                case 652:
                    Word652 = Word652 & ~(one << (aElement & 0x3F));
                    break;
                case 653:
                    Word653 = Word653 & ~(one << (aElement & 0x3F));
                    break;
                case 654:
                    Word654 = Word654 & ~(one << (aElement & 0x3F));
                    break;
                case 655:
                    Word655 = Word655 & ~(one << (aElement & 0x3F));
                    break;
                case 656:
                    Word656 = Word656 & ~(one << (aElement & 0x3F));
                    break;
                case 657:
                    Word657 = Word657 & ~(one << (aElement & 0x3F));
                    break;
                case 658:
                    Word658 = Word658 & ~(one << (aElement & 0x3F));
                    break;
                case 659:
                    Word659 = Word659 & ~(one << (aElement & 0x3F));
                    break;
                case 660:
                    Word660 = Word660 & ~(one << (aElement & 0x3F));
                    break;
                case 661:
                    Word661 = Word661 & ~(one << (aElement & 0x3F));
                    break;
                case 662:
                    Word662 = Word662 & ~(one << (aElement & 0x3F));
                    break;
                case 663:
                    Word663 = Word663 & ~(one << (aElement & 0x3F));
                    break;
                case 664:
                    Word664 = Word664 & ~(one << (aElement & 0x3F));
                    break;
                case 665:
                    Word665 = Word665 & ~(one << (aElement & 0x3F));
                    break;
                case 666:
                    Word666 = Word666 & ~(one << (aElement & 0x3F));
                    break;
                case 667:
                    Word667 = Word667 & ~(one << (aElement & 0x3F));
                    break;
                case 668:
                    Word668 = Word668 & ~(one << (aElement & 0x3F));
                    break;
                case 669:
                    Word669 = Word669 & ~(one << (aElement & 0x3F));
                    break;
                case 670:
                    Word670 = Word670 & ~(one << (aElement & 0x3F));
                    break;
                case 671:
                    Word671 = Word671 & ~(one << (aElement & 0x3F));
                    break;
                case 672:
                    Word672 = Word672 & ~(one << (aElement & 0x3F));
                    break;
                case 673:
                    Word673 = Word673 & ~(one << (aElement & 0x3F));
                    break;
                case 674:
                    Word674 = Word674 & ~(one << (aElement & 0x3F));
                    break;
                case 675:
                    Word675 = Word675 & ~(one << (aElement & 0x3F));
                    break;
                case 676:
                    Word676 = Word676 & ~(one << (aElement & 0x3F));
                    break;
                case 677:
                    Word677 = Word677 & ~(one << (aElement & 0x3F));
                    break;
                case 678:
                    Word678 = Word678 & ~(one << (aElement & 0x3F));
                    break;
                case 679:
                    Word679 = Word679 & ~(one << (aElement & 0x3F));
                    break;
                case 680:
                    Word680 = Word680 & ~(one << (aElement & 0x3F));
                    break;
                case 681:
                    Word681 = Word681 & ~(one << (aElement & 0x3F));
                    break;
                case 682:
                    Word682 = Word682 & ~(one << (aElement & 0x3F));
                    break;
                case 683:
                    Word683 = Word683 & ~(one << (aElement & 0x3F));
                    break;
                case 684:
                    Word684 = Word684 & ~(one << (aElement & 0x3F));
                    break;
                case 685:
                    Word685 = Word685 & ~(one << (aElement & 0x3F));
                    break;
                case 686:
                    Word686 = Word686 & ~(one << (aElement & 0x3F));
                    break;
                case 687:
                    Word687 = Word687 & ~(one << (aElement & 0x3F));
                    break;
                case 688:
                    Word688 = Word688 & ~(one << (aElement & 0x3F));
                    break;
                case 689:
                    Word689 = Word689 & ~(one << (aElement & 0x3F));
                    break;
                case 690:
                    Word690 = Word690 & ~(one << (aElement & 0x3F));
                    break;
                case 691:
                    Word691 = Word691 & ~(one << (aElement & 0x3F));
                    break;
                case 692:
                    Word692 = Word692 & ~(one << (aElement & 0x3F));
                    break;
                case 693:
                    Word693 = Word693 & ~(one << (aElement & 0x3F));
                    break;
                case 694:
                    Word694 = Word694 & ~(one << (aElement & 0x3F));
                    break;
                case 695:
                    Word695 = Word695 & ~(one << (aElement & 0x3F));
                    break;
                case 696:
                    Word696 = Word696 & ~(one << (aElement & 0x3F));
                    break;
                case 697:
                    Word697 = Word697 & ~(one << (aElement & 0x3F));
                    break;
                case 698:
                    Word698 = Word698 & ~(one << (aElement & 0x3F));
                    break;
                case 699:
                    Word699 = Word699 & ~(one << (aElement & 0x3F));
                    break;
                // Word700 holds codes 44800 to 44863; code 44844 lands on bit 44.
                case 700:
                    Word700 = Word700 & ~(one << (aElement & 0x3F));
                    break;
                case 701:
                    Word701 = Word701 & ~(one << (aElement & 0x3F));
                    break;
                case 702:
                    Word702 = Word702 & ~(one << (aElement & 0x3F));
                    break;
                case 703:
                    Word703 = Word703 & ~(one << (aElement & 0x3F));
                    break;
                // Word704 holds codes 45056 to 45119; code 45056 is 0xB000 and clears bit 0.
                case 704:
                    Word704 = Word704 & ~(one << (aElement & 0x3F));
                    break;
                case 705:
                    Word705 = Word705 & ~(one << (aElement & 0x3F));
                    break;
                case 706:
                    Word706 = Word706 & ~(one << (aElement & 0x3F));
                    break;
                case 707:
                    Word707 = Word707 & ~(one << (aElement & 0x3F));
                    break;
                case 708:
                    Word708 = Word708 & ~(one << (aElement & 0x3F));
                    break;
                case 709:
                    Word709 = Word709 & ~(one << (aElement & 0x3F));
                    break;
                case 710:
                    Word710 = Word710 & ~(one << (aElement & 0x3F));
                    break;
                case 711:
                    Word711 = Word711 & ~(one << (aElement & 0x3F));
                    break;
                case 712:
                    Word712 = Word712 & ~(one << (aElement & 0x3F));
                    break;
                case 713:
                    Word713 = Word713 & ~(one << (aElement & 0x3F));
                    break;
                case 714:
                    Word714 = Word714 & ~(one << (aElement & 0x3F));
                    break;
                case 715:
                    Word715 = Word715 & ~(one << (aElement & 0x3F));
                    break;
                case 716:
                    Word716 = Word716 & ~(one << (aElement & 0x3F));
                    break;
                case 717:
                    Word717 = Word717 & ~(one << (aElement & 0x3F));
                    break;
                case 718:
                    Word718 = Word718 & ~(one << (aElement & 0x3F));
                    break;
                case 719:
                    Word719 = Word719 & ~(one << (aElement & 0x3F));
                    break;
                case 720:
                    Word720 = Word720 & ~(one << (aElement & 0x3F));
                    break;
                case 721:
                    Word721 = Word721 & ~(one << (aElement & 0x3F));
                    break;
                case 722:
                    Word722 = Word722 & ~(one << (aElement & 0x3F));
                    break;
                case 723:
                    Word723 = Word723 & ~(one << (aElement & 0x3F));
                    break;
                case 724:
                    Word724 = Word724 & ~(one << (aElement & 0x3F));
                    break;
                case 725:
                    Word725 = Word725 & ~(one << (aElement & 0x3F));
                    break;
                case 726:
                    Word726 = Word726 & ~(one << (aElement & 0x3F));
                    break;
                case 727:
                    Word727 = Word727 & ~(one << (aElement & 0x3F));
                    break;
                case 728:
                    Word728 = Word728 & ~(one << (aElement & 0x3F));
                    break;
                case 729:
                    Word729 = Word729 & ~(one << (aElement & 0x3F));
                    break;
                case 730:
                    Word730 = Word730 & ~(one << (aElement & 0x3F));
                    break;
                case 731:
                    Word731 = Word731 & ~(one << (aElement & 0x3F));
                    break;
                case 732:
                    Word732 = Word732 & ~(one << (aElement & 0x3F));
                    break;
                case 733:
                    Word733 = Word733 & ~(one << (aElement & 0x3F));
                    break;
                case 734:
                    Word734 = Word734 & ~(one << (aElement & 0x3F));
                    break;
                case 735:
                    Word735 = Word735 & ~(one << (aElement & 0x3F));
                    break;
                case 736:
                    Word736 = Word736 & ~(one << (aElement & 0x3F));
                    break;
                case 737:
                    Word737 = Word737 & ~(one << (aElement & 0x3F));
                    break;
                case 738:
                    Word738 = Word738 & ~(one << (aElement & 0x3F));
                    break;
                case 739:
                    Word739 = Word739 & ~(one << (aElement & 0x3F));
                    break;
                case 740:
                    Word740 = Word740 & ~(one << (aElement & 0x3F));
                    break;
                case 741:
                    Word741 = Word741 & ~(one << (aElement & 0x3F));
                    break;
                case 742:
                    Word742 = Word742 & ~(one << (aElement & 0x3F));
                    break;
                case 743:
                    Word743 = Word743 & ~(one << (aElement & 0x3F));
                    break;
                case 744:
                    Word744 = Word744 & ~(one << (aElement & 0x3F));
                    break;
                case 745:
                    Word745 = Word745 & ~(one << (aElement & 0x3F));
                    break;
                case 746:
                    Word746 = Word746 & ~(one << (aElement & 0x3F));
                    break;
                case 747:
                    Word747 = Word747 & ~(one << (aElement & 0x3F));
                    break;
                case 748:
                    Word748 = Word748 & ~(one << (aElement & 0x3F));
                    break;
                case 749:
                    Word749 = Word749 & ~(one << (aElement & 0x3F));
                    break;
                // Word750 holds codes 48000 to 48063; code 48048 lands on bit 48.
                case 750:
                    Word750 = Word750 & ~(one << (aElement & 0x3F));
                    break;
                case 751:
                    Word751 = Word751 & ~(one << (aElement & 0x3F));
                    break;
                case 752:
                    Word752 = Word752 & ~(one << (aElement & 0x3F));
                    break;
                case 753:
                    Word753 = Word753 & ~(one << (aElement & 0x3F));
                    break;
                case 754:
                    Word754 = Word754 & ~(one << (aElement & 0x3F));
                    break;
                case 755:
                    Word755 = Word755 & ~(one << (aElement & 0x3F));
                    break;
                case 756:
                    Word756 = Word756 & ~(one << (aElement & 0x3F));
                    break;
                case 757:
                    Word757 = Word757 & ~(one << (aElement & 0x3F));
                    break;
                case 758:
                    Word758 = Word758 & ~(one << (aElement & 0x3F));
                    break;
                case 759:
                    Word759 = Word759 & ~(one << (aElement & 0x3F));
                    break;
                case 760:
                    Word760 = Word760 & ~(one << (aElement & 0x3F));
                    break;
                case 761:
                    Word761 = Word761 & ~(one << (aElement & 0x3F));
                    break;
                case 762:
                    Word762 = Word762 & ~(one << (aElement & 0x3F));
                    break;
                case 763:
                    Word763 = Word763 & ~(one << (aElement & 0x3F));
                    break;
                case 764:
                    Word764 = Word764 & ~(one << (aElement & 0x3F));
                    break;
                case 765:
                    Word765 = Word765 & ~(one << (aElement & 0x3F));
                    break;
                case 766:
                    Word766 = Word766 & ~(one << (aElement & 0x3F));
                    break;
                case 767:
                    Word767 = Word767 & ~(one << (aElement & 0x3F));
                    break;
                // Word768 holds codes 49152 to 49215; code 49152 is 0xC000 and clears bit 0.
                case 768:
                    Word768 = Word768 & ~(one << (aElement & 0x3F));
                    break;
                case 769:
                    Word769 = Word769 & ~(one << (aElement & 0x3F));
                    break;
                case 770:
                    Word770 = Word770 & ~(one << (aElement & 0x3F));
                    break;
                case 771:
                    Word771 = Word771 & ~(one << (aElement & 0x3F));
                    break;
                case 772:
                    Word772 = Word772 & ~(one << (aElement & 0x3F));
                    break;
                case 773:
                    Word773 = Word773 & ~(one << (aElement & 0x3F));
                    break;
                case 774:
                    Word774 = Word774 & ~(one << (aElement & 0x3F));
                    break;
                case 775:
                    Word775 = Word775 & ~(one << (aElement & 0x3F));
                    break;
                case 776:
                    Word776 = Word776 & ~(one << (aElement & 0x3F));
                    break;
                case 777:
                    Word777 = Word777 & ~(one << (aElement & 0x3F));
                    break;
                case 778:
                    Word778 = Word778 & ~(one << (aElement & 0x3F));
                    break;
                case 779:
                    Word779 = Word779 & ~(one << (aElement & 0x3F));
                    break;
                case 780:
                    Word780 = Word780 & ~(one << (aElement & 0x3F));
                    break;
                case 781:
                    Word781 = Word781 & ~(one << (aElement & 0x3F));
                    break;
                case 782:
                    Word782 = Word782 & ~(one << (aElement & 0x3F));
                    break;
                case 783:
                    Word783 = Word783 & ~(one << (aElement & 0x3F));
                    break;
                case 784:
                    Word784 = Word784 & ~(one << (aElement & 0x3F));
                    break;
                case 785:
                    Word785 = Word785 & ~(one << (aElement & 0x3F));
                    break;
                case 786:
                    Word786 = Word786 & ~(one << (aElement & 0x3F));
                    break;
                case 787:
                    Word787 = Word787 & ~(one << (aElement & 0x3F));
                    break;
                case 788:
                    Word788 = Word788 & ~(one << (aElement & 0x3F));
                    break;
                case 789:
                    Word789 = Word789 & ~(one << (aElement & 0x3F));
                    break;
                case 790:
                    Word790 = Word790 & ~(one << (aElement & 0x3F));
                    break;
                case 791:
                    Word791 = Word791 & ~(one << (aElement & 0x3F));
                    break;
                case 792:
                    Word792 = Word792 & ~(one << (aElement & 0x3F));
                    break;
                case 793:
                    Word793 = Word793 & ~(one << (aElement & 0x3F));
                    break;
                case 794:
                    Word794 = Word794 & ~(one << (aElement & 0x3F));
                    break;
                case 795:
                    Word795 = Word795 & ~(one << (aElement & 0x3F));
                    break;
                case 796:
                    Word796 = Word796 & ~(one << (aElement & 0x3F));
                    break;
                case 797:
                    Word797 = Word797 & ~(one << (aElement & 0x3F));
                    break;
                case 798:
                    Word798 = Word798 & ~(one << (aElement & 0x3F));
                    break;
                case 799:
                    Word799 = Word799 & ~(one << (aElement & 0x3F));
                    break;
                // Word800 holds codes 51200 to 51263; code 51250 lands on bit 50.
                case 800:
                    Word800 = Word800 & ~(one << (aElement & 0x3F));
                    break;
                case 801:
                    Word801 = Word801 & ~(one << (aElement & 0x3F));
                    break;
                case 802:
                    Word802 = Word802 & ~(one << (aElement & 0x3F));
                    break;
                case 803:
                    Word803 = Word803 & ~(one << (aElement & 0x3F));
                    break;
                case 804:
                    Word804 = Word804 & ~(one << (aElement & 0x3F));
                    break;
                case 805:
                    Word805 = Word805 & ~(one << (aElement & 0x3F));
                    break;
                case 806:
                    Word806 = Word806 & ~(one << (aElement & 0x3F));
                    break;
                case 807:
                    Word807 = Word807 & ~(one << (aElement & 0x3F));
                    break;
                case 808:
                    Word808 = Word808 & ~(one << (aElement & 0x3F));
                    break;
                case 809:
                    Word809 = Word809 & ~(one << (aElement & 0x3F));
                    break;
                case 810:
                    Word810 = Word810 & ~(one << (aElement & 0x3F));
                    break;
                case 811:
                    Word811 = Word811 & ~(one << (aElement & 0x3F));
                    break;
                case 812:
                    Word812 = Word812 & ~(one << (aElement & 0x3F));
                    break;
                case 813:
                    Word813 = Word813 & ~(one << (aElement & 0x3F));
                    break;
                case 814:
                    Word814 = Word814 & ~(one << (aElement & 0x3F));
                    break;
                case 815:
                    Word815 = Word815 & ~(one << (aElement & 0x3F));
                    break;
                case 816:
                    Word816 = Word816 & ~(one << (aElement & 0x3F));
                    break;
                case 817:
                    Word817 = Word817 & ~(one << (aElement & 0x3F));
                    break;
                case 818:
                    Word818 = Word818 & ~(one << (aElement & 0x3F));
                    break;
                case 819:
                    Word819 = Word819 & ~(one << (aElement & 0x3F));
                    break;
                case 820:
                    Word820 = Word820 & ~(one << (aElement & 0x3F));
                    break;
                case 821:
                    Word821 = Word821 & ~(one << (aElement & 0x3F));
                    break;
                case 822:
                    Word822 = Word822 & ~(one << (aElement & 0x3F));
                    break;
                case 823:
                    Word823 = Word823 & ~(one << (aElement & 0x3F));
                    break;
                case 824:
                    Word824 = Word824 & ~(one << (aElement & 0x3F));
                    break;
                case 825:
                    Word825 = Word825 & ~(one << (aElement & 0x3F));
                    break;
                case 826:
                    Word826 = Word826 & ~(one << (aElement & 0x3F));
                    break;
                case 827:
                    Word827 = Word827 & ~(one << (aElement & 0x3F));
                    break;
                case 828:
                    Word828 = Word828 & ~(one << (aElement & 0x3F));
                    break;
                case 829:
                    Word829 = Word829 & ~(one << (aElement & 0x3F));
                    break;
                case 830:
                    Word830 = Word830 & ~(one << (aElement & 0x3F));
                    break;
                case 831:
                    Word831 = Word831 & ~(one << (aElement & 0x3F));
                    break;
                // Word832 holds codes 53248 to 53311; code 53248 is 0xD000 and clears bit 0.
                case 832:
                    Word832 = Word832 & ~(one << (aElement & 0x3F));
                    break;
                case 833:
                    Word833 = Word833 & ~(one << (aElement & 0x3F));
                    break;
                case 834:
                    Word834 = Word834 & ~(one << (aElement & 0x3F));
                    break;
                case 835:
                    Word835 = Word835 & ~(one << (aElement & 0x3F));
                    break;
                case 836:
                    Word836 = Word836 & ~(one << (aElement & 0x3F));
                    break;
                case 837:
                    Word837 = Word837 & ~(one << (aElement & 0x3F));
                    break;
                case 838:
                    Word838 = Word838 & ~(one << (aElement & 0x3F));
                    break;
                case 839:
                    Word839 = Word839 & ~(one << (aElement & 0x3F));
                    break;
                case 840:
                    Word840 = Word840 & ~(one << (aElement & 0x3F));
                    break;
                case 841:
                    Word841 = Word841 & ~(one << (aElement & 0x3F));
                    break;
                case 842:
                    Word842 = Word842 & ~(one << (aElement & 0x3F));
                    break;
                case 843:
                    Word843 = Word843 & ~(one << (aElement & 0x3F));
                    break;
                case 844:
                    Word844 = Word844 & ~(one << (aElement & 0x3F));
                    break;
                case 845:
                    Word845 = Word845 & ~(one << (aElement & 0x3F));
                    break;
                case 846:
                    Word846 = Word846 & ~(one << (aElement & 0x3F));
                    break;
                case 847:
                    Word847 = Word847 & ~(one << (aElement & 0x3F));
                    break;
                case 848:
                    Word848 = Word848 & ~(one << (aElement & 0x3F));
                    break;
                case 849:
                    Word849 = Word849 & ~(one << (aElement & 0x3F));
                    break;
                // Word850 holds codes 54400 to 54463; code 54440 lands on bit 40.
                case 850:
                    Word850 = Word850 & ~(one << (aElement & 0x3F));
                    break;
                case 851:
                    Word851 = Word851 & ~(one << (aElement & 0x3F));
                    break;
                case 852:
                    Word852 = Word852 & ~(one << (aElement & 0x3F));
                    break;
                case 853:
                    Word853 = Word853 & ~(one << (aElement & 0x3F));
                    break;
                case 854:
                    Word854 = Word854 & ~(one << (aElement & 0x3F));
                    break;
                case 855:
                    Word855 = Word855 & ~(one << (aElement & 0x3F));
                    break;
                case 856:
                    Word856 = Word856 & ~(one << (aElement & 0x3F));
                    break;
                case 857:
                    Word857 = Word857 & ~(one << (aElement & 0x3F));
                    break;
                case 858:
                    Word858 = Word858 & ~(one << (aElement & 0x3F));
                    break;
                case 859:
                    Word859 = Word859 & ~(one << (aElement & 0x3F));
                    break;
                case 860:
                    Word860 = Word860 & ~(one << (aElement & 0x3F));
                    break;
                case 861:
                    Word861 = Word861 & ~(one << (aElement & 0x3F));
                    break;
                case 862:
                    Word862 = Word862 & ~(one << (aElement & 0x3F));
                    break;
                case 863:
                    Word863 = Word863 & ~(one << (aElement & 0x3F));
                    break;
                // Word864 holds codes 55296 to 55359; code 55296 is 0xD800 and clears bit 0.
                case 864:
                    Word864 = Word864 & ~(one << (aElement & 0x3F));
                    break;
                case 865:
                    Word865 = Word865 & ~(one << (aElement & 0x3F));
                    break;
                case 866:
                    Word866 = Word866 & ~(one << (aElement & 0x3F));
                    break;
                case 867:
                    Word867 = Word867 & ~(one << (aElement & 0x3F));
                    break;
                case 868:
                    Word868 = Word868 & ~(one << (aElement & 0x3F));
                    break;
                case 869:
                    Word869 = Word869 & ~(one << (aElement & 0x3F));
                    break;
                case 870:
                    Word870 = Word870 & ~(one << (aElement & 0x3F));
                    break;
                case 871:
                    Word871 = Word871 & ~(one << (aElement & 0x3F));
                    break;
                case 872:
                    Word872 = Word872 & ~(one << (aElement & 0x3F));
                    break;
                case 873:
                    Word873 = Word873 & ~(one << (aElement & 0x3F));
                    break;
                case 874:
                    Word874 = Word874 & ~(one << (aElement & 0x3F));
                    break;
                case 875:
                    Word875 = Word875 & ~(one << (aElement & 0x3F));
                    break;
                case 876:
                    Word876 = Word876 & ~(one << (aElement & 0x3F));
                    break;
                case 877:
                    Word877 = Word877 & ~(one << (aElement & 0x3F));
                    break;
                case 878:
                    Word878 = Word878 & ~(one << (aElement & 0x3F));
                    break;
                case 879:
                    Word879 = Word879 & ~(one << (aElement & 0x3F));
                    break;
                case 880:
                    Word880 = Word880 & ~(one << (aElement & 0x3F));
                    break;
                case 881:
                    Word881 = Word881 & ~(one << (aElement & 0x3F));
                    break;
                case 882:
                    Word882 = Word882 & ~(one << (aElement & 0x3F));
                    break;
                case 883:
                    Word883 = Word883 & ~(one << (aElement & 0x3F));
                    break;
                case 884:
                    Word884 = Word884 & ~(one << (aElement & 0x3F));
                    break;
                case 885:
                    Word885 = Word885 & ~(one << (aElement & 0x3F));
                    break;
                case 886:
                    Word886 = Word886 & ~(one << (aElement & 0x3F));
                    break;
                case 887:
                    Word887 = Word887 & ~(one << (aElement & 0x3F));
                    break;
                case 888:
                    Word888 = Word888 & ~(one << (aElement & 0x3F));
                    break;
                case 889:
                    Word889 = Word889 & ~(one << (aElement & 0x3F));
                    break;
                case 890:
                    Word890 = Word890 & ~(one << (aElement & 0x3F));
                    break;
                case 891:
                    Word891 = Word891 & ~(one << (aElement & 0x3F));
                    break;
                case 892:
                    Word892 = Word892 & ~(one << (aElement & 0x3F));
                    break;
                case 893:
                    Word893 = Word893 & ~(one << (aElement & 0x3F));
                    break;
                case 894:
                    Word894 = Word894 & ~(one << (aElement & 0x3F));
                    break;
                case 895:
                    Word895 = Word895 & ~(one << (aElement & 0x3F));
                    break;
                // Word896 holds codes 57344 to 57407; code 57344 is 0xE000 and clears bit 0.
                case 896:
                    Word896 = Word896 & ~(one << (aElement & 0x3F));
                    break;
                case 897:
                    Word897 = Word897 & ~(one << (aElement & 0x3F));
                    break;
                case 898:
                    Word898 = Word898 & ~(one << (aElement & 0x3F));
                    break;
                case 899:
                    Word899 = Word899 & ~(one << (aElement & 0x3F));
                    break;
                // Word900 holds codes 57600 to 57663; code 57601 lands on bit 1.
                case 900:
                    Word900 = Word900 & ~(one << (aElement & 0x3F));
                    break;
                case 901:
                    Word901 = Word901 & ~(one << (aElement & 0x3F));
                    break;
                case 902:
                    Word902 = Word902 & ~(one << (aElement & 0x3F));
                    break;
                case 903:
                    Word903 = Word903 & ~(one << (aElement & 0x3F));
                    break;
                case 904:
                    Word904 = Word904 & ~(one << (aElement & 0x3F));
                    break;
                case 905:
                    Word905 = Word905 & ~(one << (aElement & 0x3F));
                    break;
                case 906:
                    Word906 = Word906 & ~(one << (aElement & 0x3F));
                    break;
                case 907:
                    Word907 = Word907 & ~(one << (aElement & 0x3F));
                    break;
                case 908:
                    Word908 = Word908 & ~(one << (aElement & 0x3F));
                    break;
                case 909:
                    Word909 = Word909 & ~(one << (aElement & 0x3F));
                    break;
                case 910:
                    Word910 = Word910 & ~(one << (aElement & 0x3F));
                    break;
                case 911:
                    Word911 = Word911 & ~(one << (aElement & 0x3F));
                    break;
                case 912:
                    Word912 = Word912 & ~(one << (aElement & 0x3F));
                    break;
                case 913:
                    Word913 = Word913 & ~(one << (aElement & 0x3F));
                    break;
                case 914:
                    Word914 = Word914 & ~(one << (aElement & 0x3F));
                    break;
                case 915:
                    Word915 = Word915 & ~(one << (aElement & 0x3F));
                    break;
                case 916:
                    Word916 = Word916 & ~(one << (aElement & 0x3F));
                    break;
                case 917:
                    Word917 = Word917 & ~(one << (aElement & 0x3F));
                    break;
                case 918:
                    Word918 = Word918 & ~(one << (aElement & 0x3F));
                    break;
                case 919:
                    Word919 = Word919 & ~(one << (aElement & 0x3F));
                    break;
                case 920:
                    Word920 = Word920 & ~(one << (aElement & 0x3F));
                    break;
                case 921:
                    Word921 = Word921 & ~(one << (aElement & 0x3F));
                    break;
                case 922:
                    Word922 = Word922 & ~(one << (aElement & 0x3F));
                    break;
                case 923:
                    Word923 = Word923 & ~(one << (aElement & 0x3F));
                    break;
                case 924:
                    Word924 = Word924 & ~(one << (aElement & 0x3F));
                    break;
                case 925:
                    Word925 = Word925 & ~(one << (aElement & 0x3F));
                    break;
                case 926:
                    Word926 = Word926 & ~(one << (aElement & 0x3F));
                    break;
                case 927:
                    Word927 = Word927 & ~(one << (aElement & 0x3F));
                    break;
                case 928:
                    Word928 = Word928 & ~(one << (aElement & 0x3F));
                    break;
                case 929:
                    Word929 = Word929 & ~(one << (aElement & 0x3F));
                    break;
                case 930:
                    Word930 = Word930 & ~(one << (aElement & 0x3F));
                    break;
                case 931:
                    Word931 = Word931 & ~(one << (aElement & 0x3F));
                    break;
                case 932:
                    Word932 = Word932 & ~(one << (aElement & 0x3F));
                    break;
                case 933:
                    Word933 = Word933 & ~(one << (aElement & 0x3F));
                    break;
                case 934:
                    Word934 = Word934 & ~(one << (aElement & 0x3F));
                    break;
                case 935:
                    Word935 = Word935 & ~(one << (aElement & 0x3F));
                    break;
                case 936:
                    Word936 = Word936 & ~(one << (aElement & 0x3F));
                    break;
                case 937:
                    Word937 = Word937 & ~(one << (aElement & 0x3F));
                    break;
                case 938:
                    Word938 = Word938 & ~(one << (aElement & 0x3F));
                    break;
                case 939:
                    Word939 = Word939 & ~(one << (aElement & 0x3F));
                    break;
                case 940:
                    Word940 = Word940 & ~(one << (aElement & 0x3F));
                    break;
                case 941:
                    Word941 = Word941 & ~(one << (aElement & 0x3F));
                    break;
                case 942:
                    Word942 = Word942 & ~(one << (aElement & 0x3F));
                    break;
                case 943:
                    Word943 = Word943 & ~(one << (aElement & 0x3F));
                    break;
                case 944:
                    Word944 = Word944 & ~(one << (aElement & 0x3F));
                    break;
                case 945:
                    Word945 = Word945 & ~(one << (aElement & 0x3F));
                    break;
                case 946:
                    Word946 = Word946 & ~(one << (aElement & 0x3F));
                    break;
                case 947:
                    Word947 = Word947 & ~(one << (aElement & 0x3F));
                    break;
                case 948:
                    Word948 = Word948 & ~(one << (aElement & 0x3F));
                    break;
                case 949:
                    Word949 = Word949 & ~(one << (aElement & 0x3F));
                    break;
                // Word950 holds codes 60800 to 60863; code 60863 lands on bit 63.
                case 950:
                    Word950 = Word950 & ~(one << (aElement & 0x3F));
                    break;
                case 951:
                    Word951 = Word951 & ~(one << (aElement & 0x3F));
                    break;
                case 952:
                    Word952 = Word952 & ~(one << (aElement & 0x3F));
                    break;
                case 953:
                    Word953 = Word953 & ~(one << (aElement & 0x3F));
                    break;
                case 954:
                    Word954 = Word954 & ~(one << (aElement & 0x3F));
                    break;
                case 955:
                    Word955 = Word955 & ~(one << (aElement & 0x3F));
                    break;
                case 956:
                    Word956 = Word956 & ~(one << (aElement & 0x3F));
                    break;
                case 957:
                    Word957 = Word957 & ~(one << (aElement & 0x3F));
                    break;
                case 958:
                    Word958 = Word958 & ~(one << (aElement & 0x3F));
                    break;
                case 959:
                    Word959 = Word959 & ~(one << (aElement & 0x3F));
                    break;
                // Word960 holds codes 61440 to 61503; code 61440 is 0xF000 and clears bit 0.
                case 960:
                    Word960 = Word960 & ~(one << (aElement & 0x3F));
                    break;
                case 961:
                    Word961 = Word961 & ~(one << (aElement & 0x3F));
                    break;
                case 962:
                    Word962 = Word962 & ~(one << (aElement & 0x3F));
                    break;
                case 963:
                    Word963 = Word963 & ~(one << (aElement & 0x3F));
                    break;
                case 964:
                    Word964 = Word964 & ~(one << (aElement & 0x3F));
                    break;
                case 965:
                    Word965 = Word965 & ~(one << (aElement & 0x3F));
                    break;
                case 966:
                    Word966 = Word966 & ~(one << (aElement & 0x3F));
                    break;
                case 967:
                    Word967 = Word967 & ~(one << (aElement & 0x3F));
                    break;
                case 968:
                    Word968 = Word968 & ~(one << (aElement & 0x3F));
                    break;
                case 969:
                    Word969 = Word969 & ~(one << (aElement & 0x3F));
                    break;
                case 970:
                    Word970 = Word970 & ~(one << (aElement & 0x3F));
                    break;
                case 971:
                    Word971 = Word971 & ~(one << (aElement & 0x3F));
                    break;
                case 972:
                    Word972 = Word972 & ~(one << (aElement & 0x3F));
                    break;
                case 973:
                    Word973 = Word973 & ~(one << (aElement & 0x3F));
                    break;
                case 974:
                    Word974 = Word974 & ~(one << (aElement & 0x3F));
                    break;
                case 975:
                    Word975 = Word975 & ~(one << (aElement & 0x3F));
                    break;
                case 976:
                    Word976 = Word976 & ~(one << (aElement & 0x3F));
                    break;
                case 977:
                    Word977 = Word977 & ~(one << (aElement & 0x3F));
                    break;
                case 978:
                    Word978 = Word978 & ~(one << (aElement & 0x3F));
                    break;
                case 979:
                    Word979 = Word979 & ~(one << (aElement & 0x3F));
                    break;
                case 980:
                    Word980 = Word980 & ~(one << (aElement & 0x3F));
                    break;
                case 981:
                    Word981 = Word981 & ~(one << (aElement & 0x3F));
                    break;
                case 982:
                    Word982 = Word982 & ~(one << (aElement & 0x3F));
                    break;
                case 983:
                    Word983 = Word983 & ~(one << (aElement & 0x3F));
                    break;
                case 984:
                    Word984 = Word984 & ~(one << (aElement & 0x3F));
                    break;
                case 985:
                    Word985 = Word985 & ~(one << (aElement & 0x3F));
                    break;
                case 986:
                    Word986 = Word986 & ~(one << (aElement & 0x3F));
                    break;
                case 987:
                    Word987 = Word987 & ~(one << (aElement & 0x3F));
                    break;
                case 988:
                    Word988 = Word988 & ~(one << (aElement & 0x3F));
                    break;
                case 989:
                    Word989 = Word989 & ~(one << (aElement & 0x3F));
                    break;
                case 990:
                    Word990 = Word990 & ~(one << (aElement & 0x3F));
                    break;
                case 991:
                    Word991 = Word991 & ~(one << (aElement & 0x3F));
                    break;
                case 992:
                    Word992 = Word992 & ~(one << (aElement & 0x3F));
                    break;
                case 993:
                    Word993 = Word993 & ~(one << (aElement & 0x3F));
                    break;
                case 994:
                    Word994 = Word994 & ~(one << (aElement & 0x3F));
                    break;
                case 995:
                    Word995 = Word995 & ~(one << (aElement & 0x3F));
                    break;
                case 996:
                    Word996 = Word996 & ~(one << (aElement & 0x3F));
                    break;
                case 997:
                    Word997 = Word997 & ~(one << (aElement & 0x3F));
                    break;
                case 998:
                    Word998 = Word998 & ~(one << (aElement & 0x3F));
                    break;
                case 999:
                    Word999 = Word999 & ~(one << (aElement & 0x3F));
                    break;
                // Word1000 holds codes 64000 to 64063; code 64032 lands on bit 32, another
                // position that needs the ulong constant.
                case 1000:
                    Word1000 = Word1000 & ~(one << (aElement & 0x3F));
                    break;
                case 1001:
                    Word1001 = Word1001 & ~(one << (aElement & 0x3F));
                    break;
                case 1002:
                    Word1002 = Word1002 & ~(one << (aElement & 0x3F));
                    break;
                case 1003:
                    Word1003 = Word1003 & ~(one << (aElement & 0x3F));
                    break;
                case 1004:
                    Word1004 = Word1004 & ~(one << (aElement & 0x3F));
                    break;
                case 1005:
                    Word1005 = Word1005 & ~(one << (aElement & 0x3F));
                    break;
                case 1006:
                    Word1006 = Word1006 & ~(one << (aElement & 0x3F));
                    break;
                case 1007:
                    Word1007 = Word1007 & ~(one << (aElement & 0x3F));
                    break;
                // Word1008 holds codes 64512 to 64575; code 64512 clears bit 0.
                case 1008:
                    Word1008 = Word1008 & ~(one << (aElement & 0x3F));
                    break;
                case 1009:
                    Word1009 = Word1009 & ~(one << (aElement & 0x3F));
                    break;
                case 1010:
                    Word1010 = Word1010 & ~(one << (aElement & 0x3F));
                    break;
                case 1011:
                    Word1011 = Word1011 & ~(one << (aElement & 0x3F));
                    break;
                case 1012:
                    Word1012 = Word1012 & ~(one << (aElement & 0x3F));
                    break;
                case 1013:
                    Word1013 = Word1013 & ~(one << (aElement & 0x3F));
                    break;
                case 1014:
                    Word1014 = Word1014 & ~(one << (aElement & 0x3F));
                    break;
                case 1015:
                    Word1015 = Word1015 & ~(one << (aElement & 0x3F));
                    break;
                case 1016:
                    Word1016 = Word1016 & ~(one << (aElement & 0x3F));
                    break;
                case 1017:
                    Word1017 = Word1017 & ~(one << (aElement & 0x3F));
                    break;
                case 1018:
                    Word1018 = Word1018 & ~(one << (aElement & 0x3F));
                    break;
                case 1019:
                    Word1019 = Word1019 & ~(one << (aElement & 0x3F));
                    break;
                // Word1020 holds codes 65280 to 65343; code 65280 is 0xFF00 and clears bit 0.
                case 1020:
                    Word1020 = Word1020 & ~(one << (aElement & 0x3F));
                    break;
                case 1021:
                    Word1021 = Word1021 & ~(one << (aElement & 0x3F));
                    break;
                // Word1022 holds codes 65408 to 65471; code 65470 lands on bit 62, so the mask is
                // 0xBFFFFFFFFFFFFFFF.
                case 1022:
                    Word1022 = Word1022 & ~(one << (aElement & 0x3F));
                    break;
                // Word1023 is the last field and holds codes 65472 to 65535. Code 65536 would give
                // the quotient 1024, which has no case, so it goes to the default branch.
                case 1023:
                    // For code 65472 the shift count is 0, and for the highest code it is 63;
                    // shifting a ulong by 63 gives 0x8000000000000000, which is well defined
                    // because the value is unsigned.
                    Word1023 = Word1023 & ~(one << (aElement & 0x3F));
                    break;
                // Reached for every quotient of 1024 or more. That covers codes 65536 and above,
                // such as int.MaxValue, whose quotient is 33554431, and every negative code: -1
                // becomes 4294967295 as a uint and divides to 67108863, and int.MinValue becomes
                // 2147483648 and divides to 33554432.
                default:
                    // The throw happens before any field is assigned, so a rejected code leaves
                    // the whole set unchanged. The exception is built with no argument, so it
                    // carries no parameter name or message for the caller to inspect.
                    throw new ArgumentOutOfRangeException();
            }
        }
    }
}
