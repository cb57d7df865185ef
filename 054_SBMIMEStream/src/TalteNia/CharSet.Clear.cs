using System;
namespace TalteNia
{
    [Serializable]
    internal partial struct CharSet
    {
        /// <summary>
        /// Removes code aElement from the set by clearing its bit. Codes 0 through 65535 are
        /// accepted, spread over 1024 ulong fields of 64 bits each. Any other value throws
        /// ArgumentOutOfRangeException and leaves every field unchanged. Clearing a code that is
        /// already absent changes nothing, so repeated calls are harmless. Because CharSet is a
        /// struct, calling this on a copy, such as a value read out of a collection or a readonly
        /// field, changes only that copy.
        /// </summary>
        public void Clear(int aElement)
        {
            // The mask must be built from a ulong. An int 1 would shift by only the low 5 bits of
            // the count and give a 32-bit mask, so codes at bit positions 32 to 63 of each field
            // would clear the wrong bit.
            const ulong one = 1;

            // The cast to uint sends negative codes to very large word numbers, so they reach the
            // default case and throw instead of landing in a low case. The quotient picks the
            // field and aElement & 0x3F picks the bit within it. For example, 200 / 64 = 3 and 200
            // & 63 = 8, so code 200 clears bit 8 of au. Code 65535 gives word 1023, bit 63.
            switch ((uint)aElement / 64)
            {
                // Each case number is the code divided by 64, and the field in that case holds
                // codes case*64 through case*64+63. Any other operation on the set must pair the
                // same case numbers with the same fields, or a code set through one method would
                // be read or cleared through a different field.
                case 0:
                    aq = aq & ~(one << (aElement & 0x3F));
                    break;
                case 1:
                    ar = ar & ~(one << (aElement & 0x3F));
                    break;
                case 2:
                    at = at & ~(one << (aElement & 0x3F));
                    break;
                case 3:
                    au = au & ~(one << (aElement & 0x3F));
                    break;
                case 4:
                    av = av & ~(one << (aElement & 0x3F));
                    break;
                case 5:
                    aw = aw & ~(one << (aElement & 0x3F));
                    break;
                case 6:
                    ax = ax & ~(one << (aElement & 0x3F));
                    break;
                case 7:
                    ay = ay & ~(one << (aElement & 0x3F));
                    break;
                case 8:
                    az = az & ~(one << (aElement & 0x3F));
                    break;
                case 9:
                    ba = ba & ~(one << (aElement & 0x3F));
                    break;
                case 10:
                    bb = bb & ~(one << (aElement & 0x3F));
                    break;
                case 11:
                    bc = bc & ~(one << (aElement & 0x3F));
                    break;
                case 12:
                    bd = bd & ~(one << (aElement & 0x3F));
                    break;
                case 13:
                    be = be & ~(one << (aElement & 0x3F));
                    break;
                case 14:
                    bf = bf & ~(one << (aElement & 0x3F));
                    break;
                case 15:
                    bg = bg & ~(one << (aElement & 0x3F));
                    break;
                case 16:
                    bh = bh & ~(one << (aElement & 0x3F));
                    break;
                case 17:
                    bi = bi & ~(one << (aElement & 0x3F));
                    break;
                case 18:
                    bj = bj & ~(one << (aElement & 0x3F));
                    break;
                case 19:
                    bk = bk & ~(one << (aElement & 0x3F));
                    break;
                case 20:
                    bl = bl & ~(one << (aElement & 0x3F));
                    break;
                case 21:
                    bm = bm & ~(one << (aElement & 0x3F));
                    break;
                case 22:
                    bn = bn & ~(one << (aElement & 0x3F));
                    break;
                case 23:
                    bo = bo & ~(one << (aElement & 0x3F));
                    break;
                case 24:
                    bp = bp & ~(one << (aElement & 0x3F));
                    break;
                case 25:
                    bq = bq & ~(one << (aElement & 0x3F));
                    break;
                case 26:
                    br = br & ~(one << (aElement & 0x3F));
                    break;
                case 27:
                    bs = bs & ~(one << (aElement & 0x3F));
                    break;
                case 28:
                    bt = bt & ~(one << (aElement & 0x3F));
                    break;
                case 29:
                    bu = bu & ~(one << (aElement & 0x3F));
                    break;
                case 30:
                    bv = bv & ~(one << (aElement & 0x3F));
                    break;
                case 31:
                    bw = bw & ~(one << (aElement & 0x3F));
                    break;
                case 32:
                    bx = bx & ~(one << (aElement & 0x3F));
                    break;
                case 33:
                    bz = bz & ~(one << (aElement & 0x3F));
                    break;
                case 34:
                    ca = ca & ~(one << (aElement & 0x3F));
                    break;
                case 35:
                    cb = cb & ~(one << (aElement & 0x3F));
                    break;
                case 36:
                    cc = cc & ~(one << (aElement & 0x3F));
                    break;
                case 37:
                    cd = cd & ~(one << (aElement & 0x3F));
                    break;
                case 38:
                    ce = ce & ~(one << (aElement & 0x3F));
                    break;
                case 39:
                    cf = cf & ~(one << (aElement & 0x3F));
                    break;
                case 40:
                    cg = cg & ~(one << (aElement & 0x3F));
                    break;
                case 41:
                    ci = ci & ~(one << (aElement & 0x3F));
                    break;
                case 42:
                    cj = cj & ~(one << (aElement & 0x3F));
                    break;
                case 43:
                    ck = ck & ~(one << (aElement & 0x3F));
                    break;
                case 44:
                    cl = cl & ~(one << (aElement & 0x3F));
                    break;
                case 45:
                    cm = cm & ~(one << (aElement & 0x3F));
                    break;
                case 46:
                    cn = cn & ~(one << (aElement & 0x3F));
                    break;
                case 47:
                    co = co & ~(one << (aElement & 0x3F));
                    break;
                case 48:
                    cp = cp & ~(one << (aElement & 0x3F));
                    break;
                case 49:
                    cq = cq & ~(one << (aElement & 0x3F));
                    break;
                case 50:
                    cr = cr & ~(one << (aElement & 0x3F));
                    break;
                case 51:
                    cs = cs & ~(one << (aElement & 0x3F));
                    break;
                case 52:
                    ct = ct & ~(one << (aElement & 0x3F));
                    break;
                case 53:
                    cu = cu & ~(one << (aElement & 0x3F));
                    break;
                case 54:
                    cv = cv & ~(one << (aElement & 0x3F));
                    break;
                case 55:
                    cw = cw & ~(one << (aElement & 0x3F));
                    break;
                case 56:
                    cx = cx & ~(one << (aElement & 0x3F));
                    break;
                case 57:
                    cy = cy & ~(one << (aElement & 0x3F));
                    break;
                case 58:
                    cz = cz & ~(one << (aElement & 0x3F));
                    break;
                case 59:
                    da = da & ~(one << (aElement & 0x3F));
                    break;
                case 60:
                    db = db & ~(one << (aElement & 0x3F));
                    break;
                case 61:
                    dc = dc & ~(one << (aElement & 0x3F));
                    break;
                case 62:
                    dd = dd & ~(one << (aElement & 0x3F));
                    break;
                case 63:
                    de = de & ~(one << (aElement & 0x3F));
                    break;
                case 64:
                    df = df & ~(one << (aElement & 0x3F));
                    break;
                case 65:
                    dg = dg & ~(one << (aElement & 0x3F));
                    break;
                case 66:
                    dh = dh & ~(one << (aElement & 0x3F));
                    break;
                case 67:
                    di = di & ~(one << (aElement & 0x3F));
                    break;
                case 68:
                    dj = dj & ~(one << (aElement & 0x3F));
                    break;
                case 69:
                    dk = dk & ~(one << (aElement & 0x3F));
                    break;
                case 70:
                    dl = dl & ~(one << (aElement & 0x3F));
                    break;
                case 71:
                    dm = dm & ~(one << (aElement & 0x3F));
                    break;
                case 72:
                    dn = dn & ~(one << (aElement & 0x3F));
                    break;
                case 73:
                    dp = dp & ~(one << (aElement & 0x3F));
                    break;
                case 74:
                    dq = dq & ~(one << (aElement & 0x3F));
                    break;
                case 75:
                    dr = dr & ~(one << (aElement & 0x3F));
                    break;
                case 76:
                    ds = ds & ~(one << (aElement & 0x3F));
                    break;
                case 77:
                    dt = dt & ~(one << (aElement & 0x3F));
                    break;
                case 78:
                    du = du & ~(one << (aElement & 0x3F));
                    break;
                case 79:
                    dv = dv & ~(one << (aElement & 0x3F));
                    break;
                case 80:
                    dw = dw & ~(one << (aElement & 0x3F));
                    break;
                case 81:
                    dx = dx & ~(one << (aElement & 0x3F));
                    break;
                case 82:
                    dy = dy & ~(one << (aElement & 0x3F));
                    break;
                case 83:
                    dz = dz & ~(one << (aElement & 0x3F));
                    break;
                case 84:
                    ea = ea & ~(one << (aElement & 0x3F));
                    break;
                case 85:
                    eb = eb & ~(one << (aElement & 0x3F));
                    break;
                case 86:
                    ec = ec & ~(one << (aElement & 0x3F));
                    break;
                case 87:
                    ed = ed & ~(one << (aElement & 0x3F));
                    break;
                case 88:
                    ee = ee & ~(one << (aElement & 0x3F));
                    break;
                case 89:
                    ef = ef & ~(one << (aElement & 0x3F));
                    break;
                case 90:
                    eg = eg & ~(one << (aElement & 0x3F));
                    break;
                case 91:
                    eh = eh & ~(one << (aElement & 0x3F));
                    break;
                case 92:
                    ei = ei & ~(one << (aElement & 0x3F));
                    break;
                case 93:
                    ej = ej & ~(one << (aElement & 0x3F));
                    break;
                case 94:
                    ek = ek & ~(one << (aElement & 0x3F));
                    break;
                case 95:
                    el = el & ~(one << (aElement & 0x3F));
                    break;
                case 96:
                    em = em & ~(one << (aElement & 0x3F));
                    break;
                case 97:
                    en = en & ~(one << (aElement & 0x3F));
                    break;
                case 98:
                    eo = eo & ~(one << (aElement & 0x3F));
                    break;
                case 99:
                    ep = ep & ~(one << (aElement & 0x3F));
                    break;
                case 100:
                    eq = eq & ~(one << (aElement & 0x3F));
                    break;
                case 101:
                    er = er & ~(one << (aElement & 0x3F));
                    break;
                case 102:
                    es = es & ~(one << (aElement & 0x3F));
                    break;
                case 103:
                    et = et & ~(one << (aElement & 0x3F));
                    break;
                case 104:
                    eu = eu & ~(one << (aElement & 0x3F));
                    break;
                case 105:
                    ev = ev & ~(one << (aElement & 0x3F));
                    break;
                case 106:
                    ew = ew & ~(one << (aElement & 0x3F));
                    break;
                case 107:
                    ex = ex & ~(one << (aElement & 0x3F));
                    break;
                case 108:
                    ey = ey & ~(one << (aElement & 0x3F));
                    break;
                case 109:
                    ez = ez & ~(one << (aElement & 0x3F));
                    break;
                case 110:
                    fa = fa & ~(one << (aElement & 0x3F));
                    break;
                case 111:
                    fb = fb & ~(one << (aElement & 0x3F));
                    break;
                case 112:
                    fc = fc & ~(one << (aElement & 0x3F));
                    break;
                case 113:
                    fd = fd & ~(one << (aElement & 0x3F));
                    break;
                case 114:
                    fe = fe & ~(one << (aElement & 0x3F));
                    break;
                case 115:
                    ff = ff & ~(one << (aElement & 0x3F));
                    break;
                case 116:
                    fg = fg & ~(one << (aElement & 0x3F));
                    break;
                case 117:
                    fh = fh & ~(one << (aElement & 0x3F));
                    break;
                case 118:
                    fi = fi & ~(one << (aElement & 0x3F));
                    break;
                case 119:
                    fj = fj & ~(one << (aElement & 0x3F));
                    break;
                case 120:
                    fk = fk & ~(one << (aElement & 0x3F));
                    break;
                case 121:
                    fl = fl & ~(one << (aElement & 0x3F));
                    break;
                case 122:
                    fm = fm & ~(one << (aElement & 0x3F));
                    break;
                case 123:
                    fn = fn & ~(one << (aElement & 0x3F));
                    break;
                case 124:
                    fo = fo & ~(one << (aElement & 0x3F));
                    break;
                case 125:
                    fp = fp & ~(one << (aElement & 0x3F));
                    break;
                case 126:
                    fq = fq & ~(one << (aElement & 0x3F));
                    break;
                case 127:
                    fr = fr & ~(one << (aElement & 0x3F));
                    break;
                case 128:
                    fs = fs & ~(one << (aElement & 0x3F));
                    break;
                case 129:
                    ft = ft & ~(one << (aElement & 0x3F));
                    break;
                case 130:
                    fu = fu & ~(one << (aElement & 0x3F));
                    break;
                case 131:
                    fv = fv & ~(one << (aElement & 0x3F));
                    break;
                case 132:
                    fw = fw & ~(one << (aElement & 0x3F));
                    break;
                case 133:
                    fx = fx & ~(one << (aElement & 0x3F));
                    break;
                case 134:
                    fy = fy & ~(one << (aElement & 0x3F));
                    break;
                case 135:
                    fz = fz & ~(one << (aElement & 0x3F));
                    break;
                case 136:
                    ga = ga & ~(one << (aElement & 0x3F));
                    break;
                case 137:
                    gb = gb & ~(one << (aElement & 0x3F));
                    break;
                case 138:
                    gc = gc & ~(one << (aElement & 0x3F));
                    break;
                case 139:
                    gd = gd & ~(one << (aElement & 0x3F));
                    break;
                case 140:
                    ge = ge & ~(one << (aElement & 0x3F));
                    break;
                case 141:
                    gf = gf & ~(one << (aElement & 0x3F));
                    break;
                case 142:
                    gg = gg & ~(one << (aElement & 0x3F));
                    break;
                case 143:
                    gh = gh & ~(one << (aElement & 0x3F));
                    break;
                case 144:
                    gi = gi & ~(one << (aElement & 0x3F));
                    break;
                case 145:
                    gj = gj & ~(one << (aElement & 0x3F));
                    break;
                case 146:
                    gk = gk & ~(one << (aElement & 0x3F));
                    break;
                case 147:
                    gl = gl & ~(one << (aElement & 0x3F));
                    break;
                case 148:
                    gm = gm & ~(one << (aElement & 0x3F));
                    break;
                case 149:
                    gn = gn & ~(one << (aElement & 0x3F));
                    break;
                case 150:
                    go = go & ~(one << (aElement & 0x3F));
                    break;
                case 151:
                    gp = gp & ~(one << (aElement & 0x3F));
                    break;
                case 152:
                    gq = gq & ~(one << (aElement & 0x3F));
                    break;
                case 153:
                    gr = gr & ~(one << (aElement & 0x3F));
                    break;
                case 154:
                    gs = gs & ~(one << (aElement & 0x3F));
                    break;
                case 155:
                    gt = gt & ~(one << (aElement & 0x3F));
                    break;
                case 156:
                    gu = gu & ~(one << (aElement & 0x3F));
                    break;
                case 157:
                    gv = gv & ~(one << (aElement & 0x3F));
                    break;
                case 158:
                    gw = gw & ~(one << (aElement & 0x3F));
                    break;
                case 159:
                    gx = gx & ~(one << (aElement & 0x3F));
                    break;
                case 160:
                    gy = gy & ~(one << (aElement & 0x3F));
                    break;
                case 161:
                    gz = gz & ~(one << (aElement & 0x3F));
                    break;
                case 162:
                    ha = ha & ~(one << (aElement & 0x3F));
                    break;
                case 163:
                    hb = hb & ~(one << (aElement & 0x3F));
                    break;
                case 164:
                    hd = hd & ~(one << (aElement & 0x3F));
                    break;
                case 165:
                    he = he & ~(one << (aElement & 0x3F));
                    break;
                case 166:
                    hf = hf & ~(one << (aElement & 0x3F));
                    break;
                case 167:
                    hg = hg & ~(one << (aElement & 0x3F));
                    break;
                case 168:
                    hh = hh & ~(one << (aElement & 0x3F));
                    break;
                case 169:
                    hi = hi & ~(one << (aElement & 0x3F));
                    break;
                case 170:
                    hj = hj & ~(one << (aElement & 0x3F));
                    break;
                case 171:
                    hk = hk & ~(one << (aElement & 0x3F));
                    break;
                case 172:
                    hl = hl & ~(one << (aElement & 0x3F));
                    break;
                case 173:
                    hm = hm & ~(one << (aElement & 0x3F));
                    break;
                case 174:
                    hn = hn & ~(one << (aElement & 0x3F));
                    break;
                case 175:
                    ho = ho & ~(one << (aElement & 0x3F));
                    break;
                case 176:
                    hp = hp & ~(one << (aElement & 0x3F));
                    break;
                case 177:
                    hq = hq & ~(one << (aElement & 0x3F));
                    break;
                case 178:
                    hr = hr & ~(one << (aElement & 0x3F));
                    break;
                case 179:
                    hs = hs & ~(one << (aElement & 0x3F));
                    break;
                case 180:
                    ht = ht & ~(one << (aElement & 0x3F));
                    break;
                case 181:
                    hu = hu & ~(one << (aElement & 0x3F));
                    break;
                case 182:
                    hv = hv & ~(one << (aElement & 0x3F));
                    break;
                case 183:
                    hw = hw & ~(one << (aElement & 0x3F));
                    break;
                case 184:
                    hx = hx & ~(one << (aElement & 0x3F));
                    break;
                case 185:
                    hy = hy & ~(one << (aElement & 0x3F));
                    break;
                case 186:
                    hz = hz & ~(one << (aElement & 0x3F));
                    break;
                case 187:
                    ia = ia & ~(one << (aElement & 0x3F));
                    break;
                case 188:
                    ib = ib & ~(one << (aElement & 0x3F));
                    break;
                case 189:
                    ic = ic & ~(one << (aElement & 0x3F));
                    break;
                case 190:
                    id = id & ~(one << (aElement & 0x3F));
                    break;
                case 191:
                    ie = ie & ~(one << (aElement & 0x3F));
                    break;
                case 192:
                    ig = ig & ~(one << (aElement & 0x3F));
                    break;
                case 193:
                    ih = ih & ~(one << (aElement & 0x3F));
                    break;
                case 194:
                    ii = ii & ~(one << (aElement & 0x3F));
                    break;
                case 195:
                    ij = ij & ~(one << (aElement & 0x3F));
                    break;
                case 196:
                    ik = ik & ~(one << (aElement & 0x3F));
                    break;
                case 197:
                    il = il & ~(one << (aElement & 0x3F));
                    break;
                case 198:
                    im = im & ~(one << (aElement & 0x3F));
                    break;
                case 199:
                    io = io & ~(one << (aElement & 0x3F));
                    break;
                case 200:
                    ip = ip & ~(one << (aElement & 0x3F));
                    break;
                case 201:
                    iq = iq & ~(one << (aElement & 0x3F));
                    break;
                case 202:
                    ir = ir & ~(one << (aElement & 0x3F));
                    break;
                case 203:
                    it = it & ~(one << (aElement & 0x3F));
                    break;
                case 204:
                    iu = iu & ~(one << (aElement & 0x3F));
                    break;
                case 205:
                    iv = iv & ~(one << (aElement & 0x3F));
                    break;
                case 206:
                    iw = iw & ~(one << (aElement & 0x3F));
                    break;
                case 207:
                    ix = ix & ~(one << (aElement & 0x3F));
                    break;
                case 208:
                    iy = iy & ~(one << (aElement & 0x3F));
                    break;
                case 209:
                    iz = iz & ~(one << (aElement & 0x3F));
                    break;
                case 210:
                    ja = ja & ~(one << (aElement & 0x3F));
                    break;
                case 211:
                    jb = jb & ~(one << (aElement & 0x3F));
                    break;
                case 212:
                    jc = jc & ~(one << (aElement & 0x3F));
                    break;
                case 213:
                    jd = jd & ~(one << (aElement & 0x3F));
                    break;
                case 214:
                    je = je & ~(one << (aElement & 0x3F));
                    break;
                case 215:
                    jf = jf & ~(one << (aElement & 0x3F));
                    break;
                case 216:
                    jg = jg & ~(one << (aElement & 0x3F));
                    break;
                case 217:
                    jh = jh & ~(one << (aElement & 0x3F));
                    break;
                case 218:
                    ji = ji & ~(one << (aElement & 0x3F));
                    break;
                case 219:
                    jj = jj & ~(one << (aElement & 0x3F));
                    break;
                case 220:
                    jk = jk & ~(one << (aElement & 0x3F));
                    break;
                case 221:
                    jl = jl & ~(one << (aElement & 0x3F));
                    break;
                case 222:
                    jm = jm & ~(one << (aElement & 0x3F));
                    break;
                case 223:
                    jn = jn & ~(one << (aElement & 0x3F));
                    break;
                case 224:
                    jo = jo & ~(one << (aElement & 0x3F));
                    break;
                case 225:
                    jp = jp & ~(one << (aElement & 0x3F));
                    break;
                case 226:
                    jq = jq & ~(one << (aElement & 0x3F));
                    break;
                case 227:
                    jr = jr & ~(one << (aElement & 0x3F));
                    break;
                case 228:
                    js = js & ~(one << (aElement & 0x3F));
                    break;
                case 229:
                    jt = jt & ~(one << (aElement & 0x3F));
                    break;
                case 230:
                    ju = ju & ~(one << (aElement & 0x3F));
                    break;
                case 231:
                    jv = jv & ~(one << (aElement & 0x3F));
                    break;
                case 232:
                    jw = jw & ~(one << (aElement & 0x3F));
                    break;
                case 233:
                    jx = jx & ~(one << (aElement & 0x3F));
                    break;
                case 234:
                    jy = jy & ~(one << (aElement & 0x3F));
                    break;
                case 235:
                    jz = jz & ~(one << (aElement & 0x3F));
                    break;
                case 236:
                    ka = ka & ~(one << (aElement & 0x3F));
                    break;
                case 237:
                    kb = kb & ~(one << (aElement & 0x3F));
                    break;
                case 238:
                    kc = kc & ~(one << (aElement & 0x3F));
                    break;
                case 239:
                    kd = kd & ~(one << (aElement & 0x3F));
                    break;
                case 240:
                    ke = ke & ~(one << (aElement & 0x3F));
                    break;
                case 241:
                    kf = kf & ~(one << (aElement & 0x3F));
                    break;
                case 242:
                    kg = kg & ~(one << (aElement & 0x3F));
                    break;
                case 243:
                    kh = kh & ~(one << (aElement & 0x3F));
                    break;
                case 244:
                    ki = ki & ~(one << (aElement & 0x3F));
                    break;
                case 245:
                    kj = kj & ~(one << (aElement & 0x3F));
                    break;
                case 246:
                    kk = kk & ~(one << (aElement & 0x3F));
                    break;
                case 247:
                    kl = kl & ~(one << (aElement & 0x3F));
                    break;
                case 248:
                    km = km & ~(one << (aElement & 0x3F));
                    break;
                case 249:
                    kn = kn & ~(one << (aElement & 0x3F));
                    break;
                case 250:
                    ko = ko & ~(one << (aElement & 0x3F));
                    break;
                case 251:
                    kp = kp & ~(one << (aElement & 0x3F));
                    break;
                case 252:
                    kq = kq & ~(one << (aElement & 0x3F));
                    break;
                case 253:
                    kr = kr & ~(one << (aElement & 0x3F));
                    break;
                case 254:
                    ks = ks & ~(one << (aElement & 0x3F));
                    break;
                case 255:
                    kt = kt & ~(one << (aElement & 0x3F));
                    break;
                case 256:
                    ku = ku & ~(one << (aElement & 0x3F));
                    break;
                case 257:
                    kv = kv & ~(one << (aElement & 0x3F));
                    break;
                case 258:
                    kw = kw & ~(one << (aElement & 0x3F));
                    break;
                case 259:
                    kx = kx & ~(one << (aElement & 0x3F));
                    break;
                case 260:
                    ky = ky & ~(one << (aElement & 0x3F));
                    break;
                case 261:
                    kz = kz & ~(one << (aElement & 0x3F));
                    break;
                case 262:
                    la = la & ~(one << (aElement & 0x3F));
                    break;
                case 263:
                    lb = lb & ~(one << (aElement & 0x3F));
                    break;
                case 264:
                    lc = lc & ~(one << (aElement & 0x3F));
                    break;
                case 265:
                    ld = ld & ~(one << (aElement & 0x3F));
                    break;
                case 266:
                    le = le & ~(one << (aElement & 0x3F));
                    break;
                case 267:
                    lf = lf & ~(one << (aElement & 0x3F));
                    break;
                case 268:
                    lg = lg & ~(one << (aElement & 0x3F));
                    break;
                case 269:
                    lh = lh & ~(one << (aElement & 0x3F));
                    break;
                case 270:
                    li = li & ~(one << (aElement & 0x3F));
                    break;
                case 271:
                    lj = lj & ~(one << (aElement & 0x3F));
                    break;
                case 272:
                    lk = lk & ~(one << (aElement & 0x3F));
                    break;
                case 273:
                    ll = ll & ~(one << (aElement & 0x3F));
                    break;
                case 274:
                    lm = lm & ~(one << (aElement & 0x3F));
                    break;
                case 275:
                    ln = ln & ~(one << (aElement & 0x3F));
                    break;
                case 276:
                    lo = lo & ~(one << (aElement & 0x3F));
                    break;
                case 277:
                    lp = lp & ~(one << (aElement & 0x3F));
                    break;
                case 278:
                    lq = lq & ~(one << (aElement & 0x3F));
                    break;
                case 279:
                    lr = lr & ~(one << (aElement & 0x3F));
                    break;
                case 280:
                    ls = ls & ~(one << (aElement & 0x3F));
                    break;
                case 281:
                    lt = lt & ~(one << (aElement & 0x3F));
                    break;
                case 282:
                    lu = lu & ~(one << (aElement & 0x3F));
                    break;
                case 283:
                    lv = lv & ~(one << (aElement & 0x3F));
                    break;
                case 284:
                    lw = lw & ~(one << (aElement & 0x3F));
                    break;
                case 285:
                    lx = lx & ~(one << (aElement & 0x3F));
                    break;
                case 286:
                    ly = ly & ~(one << (aElement & 0x3F));
                    break;
                case 287:
                    lz = lz & ~(one << (aElement & 0x3F));
                    break;
                case 288:
                    ma = ma & ~(one << (aElement & 0x3F));
                    break;
                case 289:
                    mb = mb & ~(one << (aElement & 0x3F));
                    break;
                case 290:
                    mc = mc & ~(one << (aElement & 0x3F));
                    break;
                case 291:
                    md = md & ~(one << (aElement & 0x3F));
                    break;
                case 292:
                    me = me & ~(one << (aElement & 0x3F));
                    break;
                case 293:
                    mf = mf & ~(one << (aElement & 0x3F));
                    break;
                case 294:
                    mg = mg & ~(one << (aElement & 0x3F));
                    break;
                case 295:
                    mh = mh & ~(one << (aElement & 0x3F));
                    break;
                case 296:
                    mi = mi & ~(one << (aElement & 0x3F));
                    break;
                case 297:
                    mj = mj & ~(one << (aElement & 0x3F));
                    break;
                case 298:
                    mk = mk & ~(one << (aElement & 0x3F));
                    break;
                case 299:
                    ml = ml & ~(one << (aElement & 0x3F));
                    break;
                case 300:
                    mm = mm & ~(one << (aElement & 0x3F));
                    break;
                case 301:
                    mn = mn & ~(one << (aElement & 0x3F));
                    break;
                case 302:
                    mo = mo & ~(one << (aElement & 0x3F));
                    break;
                case 303:
                    mq = mq & ~(one << (aElement & 0x3F));
                    break;
                case 304:
                    mr = mr & ~(one << (aElement & 0x3F));
                    break;
                case 305:
                    ms = ms & ~(one << (aElement & 0x3F));
                    break;
                case 306:
                    mt = mt & ~(one << (aElement & 0x3F));
                    break;
                case 307:
                    mu = mu & ~(one << (aElement & 0x3F));
                    break;
                case 308:
                    mv = mv & ~(one << (aElement & 0x3F));
                    break;
                case 309:
                    mw = mw & ~(one << (aElement & 0x3F));
                    break;
                case 310:
                    mx = mx & ~(one << (aElement & 0x3F));
                    break;
                case 311:
                    my = my & ~(one << (aElement & 0x3F));
                    break;
                case 312:
                    mz = mz & ~(one << (aElement & 0x3F));
                    break;
                case 313:
                    na = na & ~(one << (aElement & 0x3F));
                    break;
                case 314:
                    nb = nb & ~(one << (aElement & 0x3F));
                    break;
                case 315:
                    nc = nc & ~(one << (aElement & 0x3F));
                    break;
                case 316:
                    nd = nd & ~(one << (aElement & 0x3F));
                    break;
                case 317:
                    ne = ne & ~(one << (aElement & 0x3F));
                    break;
                case 318:
                    nf = nf & ~(one << (aElement & 0x3F));
                    break;
                case 319:
                    ng = ng & ~(one << (aElement & 0x3F));
                    break;
                case 320:
                    nh = nh & ~(one << (aElement & 0x3F));
                    break;
                case 321:
                    ni = ni & ~(one << (aElement & 0x3F));
                    break;
                case 322:
                    nj = nj & ~(one << (aElement & 0x3F));
                    break;
                case 323:
                    nk = nk & ~(one << (aElement & 0x3F));
                    break;
                case 324:
                    nl = nl & ~(one << (aElement & 0x3F));
                    break;
                case 325:
                    nm = nm & ~(one << (aElement & 0x3F));
                    break;
                case 326:
                    nn = nn & ~(one << (aElement & 0x3F));
                    break;
                case 327:
                    no = no & ~(one << (aElement & 0x3F));
                    break;
                case 328:
                    np = np & ~(one << (aElement & 0x3F));
                    break;
                case 329:
                    nq = nq & ~(one << (aElement & 0x3F));
                    break;
                case 330:
                    nr = nr & ~(one << (aElement & 0x3F));
                    break;
                case 331:
                    ns = ns & ~(one << (aElement & 0x3F));
                    break;
                case 332:
                    nt = nt & ~(one << (aElement & 0x3F));
                    break;
                case 333:
                    nu = nu & ~(one << (aElement & 0x3F));
                    break;
                case 334:
                    nv = nv & ~(one << (aElement & 0x3F));
                    break;
                case 335:
                    nw = nw & ~(one << (aElement & 0x3F));
                    break;
                case 336:
                    nx = nx & ~(one << (aElement & 0x3F));
                    break;
                case 337:
                    ny = ny & ~(one << (aElement & 0x3F));
                    break;
                case 338:
                    nz = nz & ~(one << (aElement & 0x3F));
                    break;
                case 339:
                    oa = oa & ~(one << (aElement & 0x3F));
                    break;
                case 340:
                    ob = ob & ~(one << (aElement & 0x3F));
                    break;
                case 341:
                    oc = oc & ~(one << (aElement & 0x3F));
                    break;
                case 342:
                    od = od & ~(one << (aElement & 0x3F));
                    break;
                case 343:
                    oe = oe & ~(one << (aElement & 0x3F));
                    break;
                case 344:
                    of = of & ~(one << (aElement & 0x3F));
                    break;
                case 345:
                    og = og & ~(one << (aElement & 0x3F));
                    break;
                case 346:
                    oh = oh & ~(one << (aElement & 0x3F));
                    break;
                case 347:
                    oi = oi & ~(one << (aElement & 0x3F));
                    break;
                case 348:
                    oj = oj & ~(one << (aElement & 0x3F));
                    break;
                case 349:
                    ok = ok & ~(one << (aElement & 0x3F));
                    break;
                case 350:
                    ol = ol & ~(one << (aElement & 0x3F));
                    break;
                case 351:
                    om = om & ~(one << (aElement & 0x3F));
                    break;
                case 352:
                    oo = oo & ~(one << (aElement & 0x3F));
                    break;
                case 353:
                    op = op & ~(one << (aElement & 0x3F));
                    break;
                case 354:
                    oq = oq & ~(one << (aElement & 0x3F));
                    break;
                case 355:
                    os = os & ~(one << (aElement & 0x3F));
                    break;
                case 356:
                    ot = ot & ~(one << (aElement & 0x3F));
                    break;
                case 357:
                    ou = ou & ~(one << (aElement & 0x3F));
                    break;
                case 358:
                    ov = ov & ~(one << (aElement & 0x3F));
                    break;
                case 359:
                    ow = ow & ~(one << (aElement & 0x3F));
                    break;
                case 360:
                    ox = ox & ~(one << (aElement & 0x3F));
                    break;
                case 361:
                    oy = oy & ~(one << (aElement & 0x3F));
                    break;
                case 362:
                    oz = oz & ~(one << (aElement & 0x3F));
                    break;
                case 363:
                    pa = pa & ~(one << (aElement & 0x3F));
                    break;
                case 364:
                    pb = pb & ~(one << (aElement & 0x3F));
                    break;
                case 365:
                    pc = pc & ~(one << (aElement & 0x3F));
                    break;
                case 366:
                    pd = pd & ~(one << (aElement & 0x3F));
                    break;
                case 367:
                    pe = pe & ~(one << (aElement & 0x3F));
                    break;
                case 368:
                    pf = pf & ~(one << (aElement & 0x3F));
                    break;
                case 369:
                    pg = pg & ~(one << (aElement & 0x3F));
                    break;
                case 370:
                    ph = ph & ~(one << (aElement & 0x3F));
                    break;
                case 371:
                    pi = pi & ~(one << (aElement & 0x3F));
                    break;
                case 372:
                    pj = pj & ~(one << (aElement & 0x3F));
                    break;
                case 373:
                    pk = pk & ~(one << (aElement & 0x3F));
                    break;
                case 374:
                    pl = pl & ~(one << (aElement & 0x3F));
                    break;
                case 375:
                    pm = pm & ~(one << (aElement & 0x3F));
                    break;
                case 376:
                    pn = pn & ~(one << (aElement & 0x3F));
                    break;
                case 377:
                    po = po & ~(one << (aElement & 0x3F));
                    break;
                case 378:
                    pp = pp & ~(one << (aElement & 0x3F));
                    break;
                case 379:
                    pq = pq & ~(one << (aElement & 0x3F));
                    break;
                case 380:
                    pr = pr & ~(one << (aElement & 0x3F));
                    break;
                case 381:
                    ps = ps & ~(one << (aElement & 0x3F));
                    break;
                case 382:
                    pt = pt & ~(one << (aElement & 0x3F));
                    break;
                case 383:
                    pu = pu & ~(one << (aElement & 0x3F));
                    break;
                case 384:
                    pv = pv & ~(one << (aElement & 0x3F));
                    break;
                case 385:
                    pw = pw & ~(one << (aElement & 0x3F));
                    break;
                case 386:
                    px = px & ~(one << (aElement & 0x3F));
                    break;
                case 387:
                    py = py & ~(one << (aElement & 0x3F));
                    break;
                case 388:
                    pz = pz & ~(one << (aElement & 0x3F));
                    break;
                case 389:
                    qa = qa & ~(one << (aElement & 0x3F));
                    break;
                case 390:
                    qb = qb & ~(one << (aElement & 0x3F));
                    break;
                case 391:
                    qc = qc & ~(one << (aElement & 0x3F));
                    break;
                case 392:
                    qd = qd & ~(one << (aElement & 0x3F));
                    break;
                case 393:
                    qe = qe & ~(one << (aElement & 0x3F));
                    break;
                case 394:
                    qf = qf & ~(one << (aElement & 0x3F));
                    break;
                case 395:
                    qg = qg & ~(one << (aElement & 0x3F));
                    break;
                case 396:
                    qh = qh & ~(one << (aElement & 0x3F));
                    break;
                case 397:
                    qi = qi & ~(one << (aElement & 0x3F));
                    break;
                case 398:
                    qj = qj & ~(one << (aElement & 0x3F));
                    break;
                case 399:
                    qk = qk & ~(one << (aElement & 0x3F));
                    break;
                case 400:
                    ql = ql & ~(one << (aElement & 0x3F));
                    break;
                case 401:
                    qm = qm & ~(one << (aElement & 0x3F));
                    break;
                case 402:
                    qn = qn & ~(one << (aElement & 0x3F));
                    break;
                case 403:
                    qo = qo & ~(one << (aElement & 0x3F));
                    break;
                case 404:
                    qp = qp & ~(one << (aElement & 0x3F));
                    break;
                case 405:
                    qq = qq & ~(one << (aElement & 0x3F));
                    break;
                case 406:
                    qr = qr & ~(one << (aElement & 0x3F));
                    break;
                case 407:
                    qs = qs & ~(one << (aElement & 0x3F));
                    break;
                case 408:
                    qt = qt & ~(one << (aElement & 0x3F));
                    break;
                case 409:
                    qu = qu & ~(one << (aElement & 0x3F));
                    break;
                case 410:
                    qv = qv & ~(one << (aElement & 0x3F));
                    break;
                case 411:
                    qw = qw & ~(one << (aElement & 0x3F));
                    break;
                case 412:
                    qx = qx & ~(one << (aElement & 0x3F));
                    break;
                case 413:
                    qy = qy & ~(one << (aElement & 0x3F));
                    break;
                case 414:
                    qz = qz & ~(one << (aElement & 0x3F));
                    break;
                case 415:
                    ra = ra & ~(one << (aElement & 0x3F));
                    break;
                case 416:
                    rb = rb & ~(one << (aElement & 0x3F));
                    break;
                case 417:
                    rc = rc & ~(one << (aElement & 0x3F));
                    break;
                case 418:
                    rd = rd & ~(one << (aElement & 0x3F));
                    break;
                case 419:
                    re = re & ~(one << (aElement & 0x3F));
                    break;
                case 420:
                    rf = rf & ~(one << (aElement & 0x3F));
                    break;
                case 421:
                    rg = rg & ~(one << (aElement & 0x3F));
                    break;
                case 422:
                    rh = rh & ~(one << (aElement & 0x3F));
                    break;
                case 423:
                    ri = ri & ~(one << (aElement & 0x3F));
                    break;
                case 424:
                    rj = rj & ~(one << (aElement & 0x3F));
                    break;
                case 425:
                    rk = rk & ~(one << (aElement & 0x3F));
                    break;
                case 426:
                    rl = rl & ~(one << (aElement & 0x3F));
                    break;
                case 427:
                    rm = rm & ~(one << (aElement & 0x3F));
                    break;
                case 428:
                    rn = rn & ~(one << (aElement & 0x3F));
                    break;
                case 429:
                    ro = ro & ~(one << (aElement & 0x3F));
                    break;
                case 430:
                    rp = rp & ~(one << (aElement & 0x3F));
                    break;
                case 431:
                    rq = rq & ~(one << (aElement & 0x3F));
                    break;
                case 432:
                    rr = rr & ~(one << (aElement & 0x3F));
                    break;
                case 433:
                    rs = rs & ~(one << (aElement & 0x3F));
                    break;
                case 434:
                    rt = rt & ~(one << (aElement & 0x3F));
                    break;
                case 435:
                    ru = ru & ~(one << (aElement & 0x3F));
                    break;
                case 436:
                    rv = rv & ~(one << (aElement & 0x3F));
                    break;
                case 437:
                    rw = rw & ~(one << (aElement & 0x3F));
                    break;
                case 438:
                    rx = rx & ~(one << (aElement & 0x3F));
                    break;
                case 439:
                    ry = ry & ~(one << (aElement & 0x3F));
                    break;
                case 440:
                    rz = rz & ~(one << (aElement & 0x3F));
                    break;
                case 441:
                    sa = sa & ~(one << (aElement & 0x3F));
                    break;
                case 442:
                    sb = sb & ~(one << (aElement & 0x3F));
                    break;
                case 443:
                    sc = sc & ~(one << (aElement & 0x3F));
                    break;
                case 444:
                    sd = sd & ~(one << (aElement & 0x3F));
                    break;
                case 445:
                    se = se & ~(one << (aElement & 0x3F));
                    break;
                case 446:
                    sf = sf & ~(one << (aElement & 0x3F));
                    break;
                case 447:
                    sg = sg & ~(one << (aElement & 0x3F));
                    break;
                case 448:
                    sh = sh & ~(one << (aElement & 0x3F));
                    break;
                case 449:
                    si = si & ~(one << (aElement & 0x3F));
                    break;
                case 450:
                    sj = sj & ~(one << (aElement & 0x3F));
                    break;
                case 451:
                    sk = sk & ~(one << (aElement & 0x3F));
                    break;
                case 452:
                    sl = sl & ~(one << (aElement & 0x3F));
                    break;
                case 453:
                    sm = sm & ~(one << (aElement & 0x3F));
                    break;
                case 454:
                    sn = sn & ~(one << (aElement & 0x3F));
                    break;
                case 455:
                    so = so & ~(one << (aElement & 0x3F));
                    break;
                case 456:
                    sp = sp & ~(one << (aElement & 0x3F));
                    break;
                case 457:
                    sq = sq & ~(one << (aElement & 0x3F));
                    break;
                case 458:
                    sr = sr & ~(one << (aElement & 0x3F));
                    break;
                case 459:
                    ss = ss & ~(one << (aElement & 0x3F));
                    break;
                case 460:
                    st = st & ~(one << (aElement & 0x3F));
                    break;
                case 461:
                    su = su & ~(one << (aElement & 0x3F));
                    break;
                case 462:
                    sv = sv & ~(one << (aElement & 0x3F));
                    break;
                case 463:
                    sw = sw & ~(one << (aElement & 0x3F));
                    break;
                case 464:
                    sx = sx & ~(one << (aElement & 0x3F));
                    break;
                case 465:
                    sy = sy & ~(one << (aElement & 0x3F));
                    break;
                case 466:
                    sz = sz & ~(one << (aElement & 0x3F));
                    break;
                case 467:
                    ta = ta & ~(one << (aElement & 0x3F));
                    break;
                case 468:
                    tb = tb & ~(one << (aElement & 0x3F));
                    break;
                case 469:
                    tc = tc & ~(one << (aElement & 0x3F));
                    break;
                case 470:
                    td = td & ~(one << (aElement & 0x3F));
                    break;
                case 471:
                    te = te & ~(one << (aElement & 0x3F));
                    break;
                case 472:
                    tf = tf & ~(one << (aElement & 0x3F));
                    break;
                case 473:
                    tg = tg & ~(one << (aElement & 0x3F));
                    break;
                case 474:
                    th = th & ~(one << (aElement & 0x3F));
                    break;
                case 475:
                    ti = ti & ~(one << (aElement & 0x3F));
                    break;
                case 476:
                    tj = tj & ~(one << (aElement & 0x3F));
                    break;
                case 477:
                    tk = tk & ~(one << (aElement & 0x3F));
                    break;
                case 478:
                    tl = tl & ~(one << (aElement & 0x3F));
                    break;
                case 479:
                    tm = tm & ~(one << (aElement & 0x3F));
                    break;
                case 480:
                    tn = tn & ~(one << (aElement & 0x3F));
                    break;
                case 481:
                    to = to & ~(one << (aElement & 0x3F));
                    break;
                case 482:
                    tp = tp & ~(one << (aElement & 0x3F));
                    break;
                case 483:
                    tq = tq & ~(one << (aElement & 0x3F));
                    break;
                case 484:
                    tr = tr & ~(one << (aElement & 0x3F));
                    break;
                case 485:
                    ts = ts & ~(one << (aElement & 0x3F));
                    break;
                case 486:
                    tt = tt & ~(one << (aElement & 0x3F));
                    break;
                case 487:
                    tu = tu & ~(one << (aElement & 0x3F));
                    break;
                case 488:
                    tv = tv & ~(one << (aElement & 0x3F));
                    break;
                case 489:
                    tw = tw & ~(one << (aElement & 0x3F));
                    break;
                case 490:
                    tx = tx & ~(one << (aElement & 0x3F));
                    break;
                case 491:
                    ty = ty & ~(one << (aElement & 0x3F));
                    break;
                case 492:
                    tz = tz & ~(one << (aElement & 0x3F));
                    break;
                case 493:
                    ua = ua & ~(one << (aElement & 0x3F));
                    break;
                case 494:
                    ub = ub & ~(one << (aElement & 0x3F));
                    break;
                case 495:
                    uc = uc & ~(one << (aElement & 0x3F));
                    break;
                case 496:
                    ud = ud & ~(one << (aElement & 0x3F));
                    break;
                case 497:
                    ue = ue & ~(one << (aElement & 0x3F));
                    break;
                case 498:
                    uf = uf & ~(one << (aElement & 0x3F));
                    break;
                case 499:
                    ug = ug & ~(one << (aElement & 0x3F));
                    break;
                case 500:
                    uh = uh & ~(one << (aElement & 0x3F));
                    break;
                case 501:
                    ui = ui & ~(one << (aElement & 0x3F));
                    break;
                case 502:
                    uj = uj & ~(one << (aElement & 0x3F));
                    break;
                case 503:
                    uk = uk & ~(one << (aElement & 0x3F));
                    break;
                case 504:
                    ul = ul & ~(one << (aElement & 0x3F));
                    break;
                case 505:
                    um = um & ~(one << (aElement & 0x3F));
                    break;
                case 506:
                    un = un & ~(one << (aElement & 0x3F));
                    break;
                case 507:
                    uo = uo & ~(one << (aElement & 0x3F));
                    break;
                case 508:
                    up = up & ~(one << (aElement & 0x3F));
                    break;
                case 509:
                    uq = uq & ~(one << (aElement & 0x3F));
                    break;
                case 510:
                    ur = ur & ~(one << (aElement & 0x3F));
                    break;
                case 511:
                    us = us & ~(one << (aElement & 0x3F));
                    break;
                case 512:
                    ut = ut & ~(one << (aElement & 0x3F));
                    break;
                case 513:
                    uu = uu & ~(one << (aElement & 0x3F));
                    break;
                case 514:
                    uv = uv & ~(one << (aElement & 0x3F));
                    break;
                case 515:
                    uw = uw & ~(one << (aElement & 0x3F));
                    break;
                case 516:
                    ux = ux & ~(one << (aElement & 0x3F));
                    break;
                case 517:
                    uy = uy & ~(one << (aElement & 0x3F));
                    break;
                case 518:
                    uz = uz & ~(one << (aElement & 0x3F));
                    break;
                case 519:
                    va = va & ~(one << (aElement & 0x3F));
                    break;
                case 520:
                    vb = vb & ~(one << (aElement & 0x3F));
                    break;
                case 521:
                    vc = vc & ~(one << (aElement & 0x3F));
                    break;
                case 522:
                    vd = vd & ~(one << (aElement & 0x3F));
                    break;
                case 523:
                    ve = ve & ~(one << (aElement & 0x3F));
                    break;
                case 524:
                    vf = vf & ~(one << (aElement & 0x3F));
                    break;
                case 525:
                    vg = vg & ~(one << (aElement & 0x3F));
                    break;
                case 526:
                    vh = vh & ~(one << (aElement & 0x3F));
                    break;
                case 527:
                    vi = vi & ~(one << (aElement & 0x3F));
                    break;
                case 528:
                    vj = vj & ~(one << (aElement & 0x3F));
                    break;
                case 529:
                    vk = vk & ~(one << (aElement & 0x3F));
                    break;
                case 530:
                    vl = vl & ~(one << (aElement & 0x3F));
                    break;
                case 531:
                    vm = vm & ~(one << (aElement & 0x3F));
                    break;
                case 532:
                    vn = vn & ~(one << (aElement & 0x3F));
                    break;
                case 533:
                    vo = vo & ~(one << (aElement & 0x3F));
                    break;
                case 534:
                    vp = vp & ~(one << (aElement & 0x3F));
                    break;
                case 535:
                    vq = vq & ~(one << (aElement & 0x3F));
                    break;
                case 536:
                    vr = vr & ~(one << (aElement & 0x3F));
                    break;
                case 537:
                    vs = vs & ~(one << (aElement & 0x3F));
                    break;
                case 538:
                    vt = vt & ~(one << (aElement & 0x3F));
                    break;
                case 539:
                    vu = vu & ~(one << (aElement & 0x3F));
                    break;
                case 540:
                    vv = vv & ~(one << (aElement & 0x3F));
                    break;
                case 541:
                    vw = vw & ~(one << (aElement & 0x3F));
                    break;
                case 542:
                    vx = vx & ~(one << (aElement & 0x3F));
                    break;
                case 543:
                    vy = vy & ~(one << (aElement & 0x3F));
                    break;
                case 544:
                    vz = vz & ~(one << (aElement & 0x3F));
                    break;
                case 545:
                    wa = wa & ~(one << (aElement & 0x3F));
                    break;
                case 546:
                    wb = wb & ~(one << (aElement & 0x3F));
                    break;
                case 547:
                    wc = wc & ~(one << (aElement & 0x3F));
                    break;
                case 548:
                    wd = wd & ~(one << (aElement & 0x3F));
                    break;
                case 549:
                    we = we & ~(one << (aElement & 0x3F));
                    break;
                case 550:
                    wf = wf & ~(one << (aElement & 0x3F));
                    break;
                case 551:
                    wg = wg & ~(one << (aElement & 0x3F));
                    break;
                case 552:
                    wh = wh & ~(one << (aElement & 0x3F));
                    break;
                case 553:
                    wi = wi & ~(one << (aElement & 0x3F));
                    break;
                case 554:
                    wj = wj & ~(one << (aElement & 0x3F));
                    break;
                case 555:
                    wk = wk & ~(one << (aElement & 0x3F));
                    break;
                case 556:
                    wl = wl & ~(one << (aElement & 0x3F));
                    break;
                case 557:
                    wm = wm & ~(one << (aElement & 0x3F));
                    break;
                case 558:
                    wn = wn & ~(one << (aElement & 0x3F));
                    break;
                case 559:
                    wo = wo & ~(one << (aElement & 0x3F));
                    break;
                case 560:
                    wp = wp & ~(one << (aElement & 0x3F));
                    break;
                case 561:
                    wq = wq & ~(one << (aElement & 0x3F));
                    break;
                case 562:
                    wr = wr & ~(one << (aElement & 0x3F));
                    break;
                case 563:
                    ws = ws & ~(one << (aElement & 0x3F));
                    break;
                case 564:
                    wt = wt & ~(one << (aElement & 0x3F));
                    break;
                case 565:
                    wu = wu & ~(one << (aElement & 0x3F));
                    break;
                case 566:
                    wv = wv & ~(one << (aElement & 0x3F));
                    break;
                case 567:
                    ww = ww & ~(one << (aElement & 0x3F));
                    break;
                case 568:
                    wx = wx & ~(one << (aElement & 0x3F));
                    break;
                case 569:
                    wy = wy & ~(one << (aElement & 0x3F));
                    break;
                case 570:
                    wz = wz & ~(one << (aElement & 0x3F));
                    break;
                case 571:
                    xa = xa & ~(one << (aElement & 0x3F));
                    break;
                case 572:
                    xb = xb & ~(one << (aElement & 0x3F));
                    break;
                case 573:
                    xc = xc & ~(one << (aElement & 0x3F));
                    break;
                case 574:
                    xd = xd & ~(one << (aElement & 0x3F));
                    break;
                case 575:
                    xe = xe & ~(one << (aElement & 0x3F));
                    break;
                case 576:
                    xf = xf & ~(one << (aElement & 0x3F));
                    break;
                case 577:
                    xg = xg & ~(one << (aElement & 0x3F));
                    break;
                case 578:
                    xh = xh & ~(one << (aElement & 0x3F));
                    break;
                case 579:
                    xi = xi & ~(one << (aElement & 0x3F));
                    break;
                case 580:
                    xj = xj & ~(one << (aElement & 0x3F));
                    break;
                case 581:
                    xk = xk & ~(one << (aElement & 0x3F));
                    break;
                case 582:
                    xl = xl & ~(one << (aElement & 0x3F));
                    break;
                case 583:
                    xm = xm & ~(one << (aElement & 0x3F));
                    break;
                case 584:
                    xn = xn & ~(one << (aElement & 0x3F));
                    break;
                case 585:
                    xo = xo & ~(one << (aElement & 0x3F));
                    break;
                case 586:
                    xp = xp & ~(one << (aElement & 0x3F));
                    break;
                case 587:
                    xq = xq & ~(one << (aElement & 0x3F));
                    break;
                case 588:
                    xr = xr & ~(one << (aElement & 0x3F));
                    break;
                case 589:
                    xs = xs & ~(one << (aElement & 0x3F));
                    break;
                case 590:
                    xt = xt & ~(one << (aElement & 0x3F));
                    break;
                case 591:
                    xu = xu & ~(one << (aElement & 0x3F));
                    break;
                case 592:
                    xv = xv & ~(one << (aElement & 0x3F));
                    break;
                case 593:
                    xw = xw & ~(one << (aElement & 0x3F));
                    break;
                case 594:
                    xx = xx & ~(one << (aElement & 0x3F));
                    break;
                case 595:
                    xy = xy & ~(one << (aElement & 0x3F));
                    break;
                case 596:
                    xz = xz & ~(one << (aElement & 0x3F));
                    break;
                case 597:
                    ya = ya & ~(one << (aElement & 0x3F));
                    break;
                case 598:
                    yb = yb & ~(one << (aElement & 0x3F));
                    break;
                case 599:
                    yc = yc & ~(one << (aElement & 0x3F));
                    break;
                case 600:
                    yd = yd & ~(one << (aElement & 0x3F));
                    break;
                case 601:
                    ye = ye & ~(one << (aElement & 0x3F));
                    break;
                case 602:
                    yf = yf & ~(one << (aElement & 0x3F));
                    break;
                case 603:
                    yg = yg & ~(one << (aElement & 0x3F));
                    break;
                case 604:
                    yh = yh & ~(one << (aElement & 0x3F));
                    break;
                case 605:
                    yi = yi & ~(one << (aElement & 0x3F));
                    break;
                case 606:
                    yj = yj & ~(one << (aElement & 0x3F));
                    break;
                case 607:
                    yk = yk & ~(one << (aElement & 0x3F));
                    break;
                case 608:
                    yl = yl & ~(one << (aElement & 0x3F));
                    break;
                case 609:
                    ym = ym & ~(one << (aElement & 0x3F));
                    break;
                case 610:
                    yn = yn & ~(one << (aElement & 0x3F));
                    break;
                case 611:
                    yo = yo & ~(one << (aElement & 0x3F));
                    break;
                case 612:
                    yp = yp & ~(one << (aElement & 0x3F));
                    break;
                case 613:
                    yq = yq & ~(one << (aElement & 0x3F));
                    break;
                case 614:
                    yr = yr & ~(one << (aElement & 0x3F));
                    break;
                case 615:
                    ys = ys & ~(one << (aElement & 0x3F));
                    break;
                case 616:
                    yt = yt & ~(one << (aElement & 0x3F));
                    break;
                case 617:
                    yu = yu & ~(one << (aElement & 0x3F));
                    break;
                case 618:
                    yv = yv & ~(one << (aElement & 0x3F));
                    break;
                case 619:
                    yw = yw & ~(one << (aElement & 0x3F));
                    break;
                case 620:
                    yx = yx & ~(one << (aElement & 0x3F));
                    break;
                case 621:
                    yy = yy & ~(one << (aElement & 0x3F));
                    break;
                case 622:
                    yz = yz & ~(one << (aElement & 0x3F));
                    break;
                case 623:
                    za = za & ~(one << (aElement & 0x3F));
                    break;
                case 624:
                    zb = zb & ~(one << (aElement & 0x3F));
                    break;
                case 625:
                    zc = zc & ~(one << (aElement & 0x3F));
                    break;
                case 626:
                    zd = zd & ~(one << (aElement & 0x3F));
                    break;
                case 627:
                    ze = ze & ~(one << (aElement & 0x3F));
                    break;
                case 628:
                    zf = zf & ~(one << (aElement & 0x3F));
                    break;
                case 629:
                    zg = zg & ~(one << (aElement & 0x3F));
                    break;
                case 630:
                    zh = zh & ~(one << (aElement & 0x3F));
                    break;
                case 631:
                    zi = zi & ~(one << (aElement & 0x3F));
                    break;
                case 632:
                    zj = zj & ~(one << (aElement & 0x3F));
                    break;
                case 633:
                    zk = zk & ~(one << (aElement & 0x3F));
                    break;
                case 634:
                    zl = zl & ~(one << (aElement & 0x3F));
                    break;
                case 635:
                    zm = zm & ~(one << (aElement & 0x3F));
                    break;
                case 636:
                    zn = zn & ~(one << (aElement & 0x3F));
                    break;
                case 637:
                    zo = zo & ~(one << (aElement & 0x3F));
                    break;
                case 638:
                    zp = zp & ~(one << (aElement & 0x3F));
                    break;
                case 639:
                    zq = zq & ~(one << (aElement & 0x3F));
                    break;
                case 640:
                    zr = zr & ~(one << (aElement & 0x3F));
                    break;
                case 641:
                    zs = zs & ~(one << (aElement & 0x3F));
                    break;
                case 642:
                    zt = zt & ~(one << (aElement & 0x3F));
                    break;
                case 643:
                    zu = zu & ~(one << (aElement & 0x3F));
                    break;
                case 644:
                    zv = zv & ~(one << (aElement & 0x3F));
                    break;
                case 645:
                    zw = zw & ~(one << (aElement & 0x3F));
                    break;
                case 646:
                    zx = zx & ~(one << (aElement & 0x3F));
                    break;
                case 647:
                    zy = zy & ~(one << (aElement & 0x3F));
                    break;
                case 648:
                    zz = zz & ~(one << (aElement & 0x3F));
                    break;
                case 649:
                    aaa = aaa & ~(one << (aElement & 0x3F));
                    break;
                case 650:
                    aab = aab & ~(one << (aElement & 0x3F));
                    break;
                case 651:
                    aac = aac & ~(one << (aElement & 0x3F));
                    break;
                case 652:
                    aad = aad & ~(one << (aElement & 0x3F));
                    break;
                case 653:
                    aae = aae & ~(one << (aElement & 0x3F));
                    break;
                case 654:
                    aaf = aaf & ~(one << (aElement & 0x3F));
                    break;
                case 655:
                    aag = aag & ~(one << (aElement & 0x3F));
                    break;
                case 656:
                    aah = aah & ~(one << (aElement & 0x3F));
                    break;
                case 657:
                    aai = aai & ~(one << (aElement & 0x3F));
                    break;
                case 658:
                    aaj = aaj & ~(one << (aElement & 0x3F));
                    break;
                case 659:
                    aak = aak & ~(one << (aElement & 0x3F));
                    break;
                case 660:
                    aal = aal & ~(one << (aElement & 0x3F));
                    break;
                case 661:
                    aam = aam & ~(one << (aElement & 0x3F));
                    break;
                case 662:
                    aan = aan & ~(one << (aElement & 0x3F));
                    break;
                case 663:
                    aao = aao & ~(one << (aElement & 0x3F));
                    break;
                case 664:
                    aap = aap & ~(one << (aElement & 0x3F));
                    break;
                case 665:
                    aaq = aaq & ~(one << (aElement & 0x3F));
                    break;
                case 666:
                    aar = aar & ~(one << (aElement & 0x3F));
                    break;
                case 667:
                    aas = aas & ~(one << (aElement & 0x3F));
                    break;
                case 668:
                    aat = aat & ~(one << (aElement & 0x3F));
                    break;
                case 669:
                    aau = aau & ~(one << (aElement & 0x3F));
                    break;
                case 670:
                    aav = aav & ~(one << (aElement & 0x3F));
                    break;
                case 671:
                    aaw = aaw & ~(one << (aElement & 0x3F));
                    break;
                case 672:
                    aax = aax & ~(one << (aElement & 0x3F));
                    break;
                case 673:
                    aay = aay & ~(one << (aElement & 0x3F));
                    break;
                case 674:
                    aaz = aaz & ~(one << (aElement & 0x3F));
                    break;
                case 675:
                    aba = aba & ~(one << (aElement & 0x3F));
                    break;
                case 676:
                    abb = abb & ~(one << (aElement & 0x3F));
                    break;
                case 677:
                    abc = abc & ~(one << (aElement & 0x3F));
                    break;
                case 678:
                    abd = abd & ~(one << (aElement & 0x3F));
                    break;
                case 679:
                    abe = abe & ~(one << (aElement & 0x3F));
                    break;
                case 680:
                    abf = abf & ~(one << (aElement & 0x3F));
                    break;
                case 681:
                    abg = abg & ~(one << (aElement & 0x3F));
                    break;
                case 682:
                    abh = abh & ~(one << (aElement & 0x3F));
                    break;
                case 683:
                    abi = abi & ~(one << (aElement & 0x3F));
                    break;
                case 684:
                    abj = abj & ~(one << (aElement & 0x3F));
                    break;
                case 685:
                    abk = abk & ~(one << (aElement & 0x3F));
                    break;
                case 686:
                    abl = abl & ~(one << (aElement & 0x3F));
                    break;
                case 687:
                    abm = abm & ~(one << (aElement & 0x3F));
                    break;
                case 688:
                    abn = abn & ~(one << (aElement & 0x3F));
                    break;
                case 689:
                    abo = abo & ~(one << (aElement & 0x3F));
                    break;
                case 690:
                    abp = abp & ~(one << (aElement & 0x3F));
                    break;
                case 691:
                    abq = abq & ~(one << (aElement & 0x3F));
                    break;
                case 692:
                    abr = abr & ~(one << (aElement & 0x3F));
                    break;
                case 693:
                    pelsania = pelsania & ~(one << (aElement & 0x3F));
                    break;
                case 694:
                    abt = abt & ~(one << (aElement & 0x3F));
                    break;
                case 695:
                    abu = abu & ~(one << (aElement & 0x3F));
                    break;
                case 696:
                    abv = abv & ~(one << (aElement & 0x3F));
                    break;
                case 697:
                    abw = abw & ~(one << (aElement & 0x3F));
                    break;
                case 698:
                    abx = abx & ~(one << (aElement & 0x3F));
                    break;
                case 699:
                    aby = aby & ~(one << (aElement & 0x3F));
                    break;
                case 700:
                    abz = abz & ~(one << (aElement & 0x3F));
                    break;
                case 701:
                    aca = aca & ~(one << (aElement & 0x3F));
                    break;
                case 702:
                    acb = acb & ~(one << (aElement & 0x3F));
                    break;
                case 703:
                    acc = acc & ~(one << (aElement & 0x3F));
                    break;
                case 704:
                    acd = acd & ~(one << (aElement & 0x3F));
                    break;
                case 705:
                    ace = ace & ~(one << (aElement & 0x3F));
                    break;
                case 706:
                    acf = acf & ~(one << (aElement & 0x3F));
                    break;
                case 707:
                    acg = acg & ~(one << (aElement & 0x3F));
                    break;
                case 708:
                    ach = ach & ~(one << (aElement & 0x3F));
                    break;
                case 709:
                    aci = aci & ~(one << (aElement & 0x3F));
                    break;
                case 710:
                    acj = acj & ~(one << (aElement & 0x3F));
                    break;
                case 711:
                    ack = ack & ~(one << (aElement & 0x3F));
                    break;
                case 712:
                    acl = acl & ~(one << (aElement & 0x3F));
                    break;
                case 713:
                    acm = acm & ~(one << (aElement & 0x3F));
                    break;
                case 714:
                    acn = acn & ~(one << (aElement & 0x3F));
                    break;
                case 715:
                    aco = aco & ~(one << (aElement & 0x3F));
                    break;
                case 716:
                    acp = acp & ~(one << (aElement & 0x3F));
                    break;
                case 717:
                    acq = acq & ~(one << (aElement & 0x3F));
                    break;
                case 718:
                    acr = acr & ~(one << (aElement & 0x3F));
                    break;
                case 719:
                    acs = acs & ~(one << (aElement & 0x3F));
                    break;
                case 720:
                    act = act & ~(one << (aElement & 0x3F));
                    break;
                case 721:
                    acu = acu & ~(one << (aElement & 0x3F));
                    break;
                case 722:
                    acv = acv & ~(one << (aElement & 0x3F));
                    break;
                case 723:
                    acw = acw & ~(one << (aElement & 0x3F));
                    break;
                case 724:
                    acx = acx & ~(one << (aElement & 0x3F));
                    break;
                case 725:
                    acy = acy & ~(one << (aElement & 0x3F));
                    break;
                case 726:
                    acz = acz & ~(one << (aElement & 0x3F));
                    break;
                case 727:
                    ada = ada & ~(one << (aElement & 0x3F));
                    break;
                case 728:
                    adb = adb & ~(one << (aElement & 0x3F));
                    break;
                case 729:
                    adc = adc & ~(one << (aElement & 0x3F));
                    break;
                case 730:
                    ade = ade & ~(one << (aElement & 0x3F));
                    break;
                case 731:
                    adf = adf & ~(one << (aElement & 0x3F));
                    break;
                case 732:
                    adg = adg & ~(one << (aElement & 0x3F));
                    break;
                case 733:
                    adh = adh & ~(one << (aElement & 0x3F));
                    break;
                case 734:
                    adi = adi & ~(one << (aElement & 0x3F));
                    break;
                case 735:
                    adj = adj & ~(one << (aElement & 0x3F));
                    break;
                case 736:
                    adk = adk & ~(one << (aElement & 0x3F));
                    break;
                case 737:
                    adl = adl & ~(one << (aElement & 0x3F));
                    break;
                case 738:
                    adm = adm & ~(one << (aElement & 0x3F));
                    break;
                case 739:
                    adn = adn & ~(one << (aElement & 0x3F));
                    break;
                case 740:
                    ado = ado & ~(one << (aElement & 0x3F));
                    break;
                case 741:
                    adp = adp & ~(one << (aElement & 0x3F));
                    break;
                case 742:
                    adq = adq & ~(one << (aElement & 0x3F));
                    break;
                case 743:
                    adr = adr & ~(one << (aElement & 0x3F));
                    break;
                case 744:
                    ads = ads & ~(one << (aElement & 0x3F));
                    break;
                case 745:
                    adt = adt & ~(one << (aElement & 0x3F));
                    break;
                case 746:
                    adu = adu & ~(one << (aElement & 0x3F));
                    break;
                case 747:
                    adv = adv & ~(one << (aElement & 0x3F));
                    break;
                case 748:
                    adw = adw & ~(one << (aElement & 0x3F));
                    break;
                case 749:
                    adx = adx & ~(one << (aElement & 0x3F));
                    break;
                case 750:
                    ady = ady & ~(one << (aElement & 0x3F));
                    break;
                case 751:
                    adz = adz & ~(one << (aElement & 0x3F));
                    break;
                case 752:
                    aea = aea & ~(one << (aElement & 0x3F));
                    break;
                case 753:
                    aeb = aeb & ~(one << (aElement & 0x3F));
                    break;
                case 754:
                    aec = aec & ~(one << (aElement & 0x3F));
                    break;
                case 755:
                    aed = aed & ~(one << (aElement & 0x3F));
                    break;
                case 756:
                    aee = aee & ~(one << (aElement & 0x3F));
                    break;
                case 757:
                    aef = aef & ~(one << (aElement & 0x3F));
                    break;
                case 758:
                    aeg = aeg & ~(one << (aElement & 0x3F));
                    break;
                case 759:
                    aeh = aeh & ~(one << (aElement & 0x3F));
                    break;
                case 760:
                    aei = aei & ~(one << (aElement & 0x3F));
                    break;
                case 761:
                    aej = aej & ~(one << (aElement & 0x3F));
                    break;
                case 762:
                    aek = aek & ~(one << (aElement & 0x3F));
                    break;
                case 763:
                    ael = ael & ~(one << (aElement & 0x3F));
                    break;
                case 764:
                    aem = aem & ~(one << (aElement & 0x3F));
                    break;
                case 765:
                    aen = aen & ~(one << (aElement & 0x3F));
                    break;
                case 766:
                    aeo = aeo & ~(one << (aElement & 0x3F));
                    break;
                case 767:
                    aep = aep & ~(one << (aElement & 0x3F));
                    break;
                case 768:
                    aeq = aeq & ~(one << (aElement & 0x3F));
                    break;
                case 769:
                    aer = aer & ~(one << (aElement & 0x3F));
                    break;
                case 770:
                    aes = aes & ~(one << (aElement & 0x3F));
                    break;
                case 771:
                    aet = aet & ~(one << (aElement & 0x3F));
                    break;
                case 772:
                    aeu = aeu & ~(one << (aElement & 0x3F));
                    break;
                case 773:
                    aev = aev & ~(one << (aElement & 0x3F));
                    break;
                case 774:
                    aew = aew & ~(one << (aElement & 0x3F));
                    break;
                case 775:
                    aex = aex & ~(one << (aElement & 0x3F));
                    break;
                case 776:
                    aey = aey & ~(one << (aElement & 0x3F));
                    break;
                case 777:
                    aez = aez & ~(one << (aElement & 0x3F));
                    break;
                case 778:
                    afa = afa & ~(one << (aElement & 0x3F));
                    break;
                case 779:
                    afb = afb & ~(one << (aElement & 0x3F));
                    break;
                case 780:
                    afc = afc & ~(one << (aElement & 0x3F));
                    break;
                case 781:
                    afd = afd & ~(one << (aElement & 0x3F));
                    break;
                case 782:
                    afe = afe & ~(one << (aElement & 0x3F));
                    break;
                case 783:
                    aff = aff & ~(one << (aElement & 0x3F));
                    break;
                case 784:
                    afg = afg & ~(one << (aElement & 0x3F));
                    break;
                case 785:
                    afh = afh & ~(one << (aElement & 0x3F));
                    break;
                case 786:
                    afi = afi & ~(one << (aElement & 0x3F));
                    break;
                case 787:
                    afj = afj & ~(one << (aElement & 0x3F));
                    break;
                case 788:
                    afk = afk & ~(one << (aElement & 0x3F));
                    break;
                case 789:
                    afl = afl & ~(one << (aElement & 0x3F));
                    break;
                case 790:
                    afm = afm & ~(one << (aElement & 0x3F));
                    break;
                case 791:
                    afn = afn & ~(one << (aElement & 0x3F));
                    break;
                case 792:
                    afo = afo & ~(one << (aElement & 0x3F));
                    break;
                case 793:
                    afp = afp & ~(one << (aElement & 0x3F));
                    break;
                case 794:
                    afq = afq & ~(one << (aElement & 0x3F));
                    break;
                case 795:
                    afr = afr & ~(one << (aElement & 0x3F));
                    break;
                case 796:
                    afs = afs & ~(one << (aElement & 0x3F));
                    break;
                case 797:
                    aft = aft & ~(one << (aElement & 0x3F));
                    break;
                case 798:
                    afu = afu & ~(one << (aElement & 0x3F));
                    break;
                case 799:
                    afv = afv & ~(one << (aElement & 0x3F));
                    break;
                case 800:
                    afw = afw & ~(one << (aElement & 0x3F));
                    break;
                case 801:
                    afx = afx & ~(one << (aElement & 0x3F));
                    break;
                case 802:
                    afy = afy & ~(one << (aElement & 0x3F));
                    break;
                case 803:
                    afz = afz & ~(one << (aElement & 0x3F));
                    break;
                case 804:
                    aga = aga & ~(one << (aElement & 0x3F));
                    break;
                case 805:
                    agb = agb & ~(one << (aElement & 0x3F));
                    break;
                case 806:
                    agc = agc & ~(one << (aElement & 0x3F));
                    break;
                case 807:
                    agd = agd & ~(one << (aElement & 0x3F));
                    break;
                case 808:
                    age = age & ~(one << (aElement & 0x3F));
                    break;
                case 809:
                    agf = agf & ~(one << (aElement & 0x3F));
                    break;
                case 810:
                    agg = agg & ~(one << (aElement & 0x3F));
                    break;
                case 811:
                    agh = agh & ~(one << (aElement & 0x3F));
                    break;
                case 812:
                    agi = agi & ~(one << (aElement & 0x3F));
                    break;
                case 813:
                    agj = agj & ~(one << (aElement & 0x3F));
                    break;
                case 814:
                    agk = agk & ~(one << (aElement & 0x3F));
                    break;
                case 815:
                    agl = agl & ~(one << (aElement & 0x3F));
                    break;
                case 816:
                    agm = agm & ~(one << (aElement & 0x3F));
                    break;
                case 817:
                    agn = agn & ~(one << (aElement & 0x3F));
                    break;
                case 818:
                    ago = ago & ~(one << (aElement & 0x3F));
                    break;
                case 819:
                    agp = agp & ~(one << (aElement & 0x3F));
                    break;
                case 820:
                    agq = agq & ~(one << (aElement & 0x3F));
                    break;
                case 821:
                    agr = agr & ~(one << (aElement & 0x3F));
                    break;
                case 822:
                    ags = ags & ~(one << (aElement & 0x3F));
                    break;
                case 823:
                    agt = agt & ~(one << (aElement & 0x3F));
                    break;
                case 824:
                    agu = agu & ~(one << (aElement & 0x3F));
                    break;
                case 825:
                    agv = agv & ~(one << (aElement & 0x3F));
                    break;
                case 826:
                    agw = agw & ~(one << (aElement & 0x3F));
                    break;
                case 827:
                    agx = agx & ~(one << (aElement & 0x3F));
                    break;
                case 828:
                    agy = agy & ~(one << (aElement & 0x3F));
                    break;
                case 829:
                    agz = agz & ~(one << (aElement & 0x3F));
                    break;
                case 830:
                    aha = aha & ~(one << (aElement & 0x3F));
                    break;
                case 831:
                    ahb = ahb & ~(one << (aElement & 0x3F));
                    break;
                case 832:
                    ahc = ahc & ~(one << (aElement & 0x3F));
                    break;
                case 833:
                    ahd = ahd & ~(one << (aElement & 0x3F));
                    break;
                case 834:
                    ahe = ahe & ~(one << (aElement & 0x3F));
                    break;
                case 835:
                    ahf = ahf & ~(one << (aElement & 0x3F));
                    break;
                case 836:
                    ahg = ahg & ~(one << (aElement & 0x3F));
                    break;
                case 837:
                    ahh = ahh & ~(one << (aElement & 0x3F));
                    break;
                case 838:
                    ahi = ahi & ~(one << (aElement & 0x3F));
                    break;
                case 839:
                    ahj = ahj & ~(one << (aElement & 0x3F));
                    break;
                case 840:
                    ahk = ahk & ~(one << (aElement & 0x3F));
                    break;
                case 841:
                    ahl = ahl & ~(one << (aElement & 0x3F));
                    break;
                case 842:
                    ahm = ahm & ~(one << (aElement & 0x3F));
                    break;
                case 843:
                    ahn = ahn & ~(one << (aElement & 0x3F));
                    break;
                case 844:
                    aho = aho & ~(one << (aElement & 0x3F));
                    break;
                case 845:
                    ahp = ahp & ~(one << (aElement & 0x3F));
                    break;
                case 846:
                    ahq = ahq & ~(one << (aElement & 0x3F));
                    break;
                case 847:
                    ahr = ahr & ~(one << (aElement & 0x3F));
                    break;
                case 848:
                    ahs = ahs & ~(one << (aElement & 0x3F));
                    break;
                case 849:
                    aht = aht & ~(one << (aElement & 0x3F));
                    break;
                case 850:
                    ahu = ahu & ~(one << (aElement & 0x3F));
                    break;
                case 851:
                    ahv = ahv & ~(one << (aElement & 0x3F));
                    break;
                case 852:
                    ahw = ahw & ~(one << (aElement & 0x3F));
                    break;
                case 853:
                    ahx = ahx & ~(one << (aElement & 0x3F));
                    break;
                case 854:
                    ahy = ahy & ~(one << (aElement & 0x3F));
                    break;
                case 855:
                    ahz = ahz & ~(one << (aElement & 0x3F));
                    break;
                case 856:
                    aia = aia & ~(one << (aElement & 0x3F));
                    break;
                case 857:
                    aib = aib & ~(one << (aElement & 0x3F));
                    break;
                case 858:
                    aic = aic & ~(one << (aElement & 0x3F));
                    break;
                case 859:
                    aid = aid & ~(one << (aElement & 0x3F));
                    break;
                case 860:
                    aie = aie & ~(one << (aElement & 0x3F));
                    break;
                case 861:
                    aif = aif & ~(one << (aElement & 0x3F));
                    break;
                case 862:
                    aig = aig & ~(one << (aElement & 0x3F));
                    break;
                case 863:
                    aih = aih & ~(one << (aElement & 0x3F));
                    break;
                case 864:
                    aii = aii & ~(one << (aElement & 0x3F));
                    break;
                case 865:
                    aij = aij & ~(one << (aElement & 0x3F));
                    break;
                case 866:
                    aik = aik & ~(one << (aElement & 0x3F));
                    break;
                case 867:
                    ail = ail & ~(one << (aElement & 0x3F));
                    break;
                case 868:
                    aim = aim & ~(one << (aElement & 0x3F));
                    break;
                case 869:
                    ain = ain & ~(one << (aElement & 0x3F));
                    break;
                case 870:
                    aio = aio & ~(one << (aElement & 0x3F));
                    break;
                case 871:
                    aip = aip & ~(one << (aElement & 0x3F));
                    break;
                case 872:
                    aiq = aiq & ~(one << (aElement & 0x3F));
                    break;
                case 873:
                    air = air & ~(one << (aElement & 0x3F));
                    break;
                case 874:
                    ais = ais & ~(one << (aElement & 0x3F));
                    break;
                case 875:
                    ait = ait & ~(one << (aElement & 0x3F));
                    break;
                case 876:
                    aiu = aiu & ~(one << (aElement & 0x3F));
                    break;
                case 877:
                    aiv = aiv & ~(one << (aElement & 0x3F));
                    break;
                case 878:
                    aiw = aiw & ~(one << (aElement & 0x3F));
                    break;
                case 879:
                    aix = aix & ~(one << (aElement & 0x3F));
                    break;
                case 880:
                    aiy = aiy & ~(one << (aElement & 0x3F));
                    break;
                case 881:
                    aiz = aiz & ~(one << (aElement & 0x3F));
                    break;
                case 882:
                    aja = aja & ~(one << (aElement & 0x3F));
                    break;
                case 883:
                    ajb = ajb & ~(one << (aElement & 0x3F));
                    break;
                case 884:
                    ajc = ajc & ~(one << (aElement & 0x3F));
                    break;
                case 885:
                    ajd = ajd & ~(one << (aElement & 0x3F));
                    break;
                case 886:
                    aje = aje & ~(one << (aElement & 0x3F));
                    break;
                case 887:
                    ajf = ajf & ~(one << (aElement & 0x3F));
                    break;
                case 888:
                    ajg = ajg & ~(one << (aElement & 0x3F));
                    break;
                case 889:
                    ajh = ajh & ~(one << (aElement & 0x3F));
                    break;
                case 890:
                    aji = aji & ~(one << (aElement & 0x3F));
                    break;
                case 891:
                    ajj = ajj & ~(one << (aElement & 0x3F));
                    break;
                case 892:
                    ajk = ajk & ~(one << (aElement & 0x3F));
                    break;
                case 893:
                    ajl = ajl & ~(one << (aElement & 0x3F));
                    break;
                case 894:
                    ajm = ajm & ~(one << (aElement & 0x3F));
                    break;
                case 895:
                    ajn = ajn & ~(one << (aElement & 0x3F));
                    break;
                case 896:
                    ajo = ajo & ~(one << (aElement & 0x3F));
                    break;
                case 897:
                    ajp = ajp & ~(one << (aElement & 0x3F));
                    break;
                case 898:
                    ajq = ajq & ~(one << (aElement & 0x3F));
                    break;
                case 899:
                    ajr = ajr & ~(one << (aElement & 0x3F));
                    break;
                case 900:
                    ajs = ajs & ~(one << (aElement & 0x3F));
                    break;
                case 901:
                    ajt = ajt & ~(one << (aElement & 0x3F));
                    break;
                case 902:
                    aju = aju & ~(one << (aElement & 0x3F));
                    break;
                case 903:
                    ajv = ajv & ~(one << (aElement & 0x3F));
                    break;
                case 904:
                    ajw = ajw & ~(one << (aElement & 0x3F));
                    break;
                case 905:
                    ajx = ajx & ~(one << (aElement & 0x3F));
                    break;
                case 906:
                    ajy = ajy & ~(one << (aElement & 0x3F));
                    break;
                case 907:
                    ajz = ajz & ~(one << (aElement & 0x3F));
                    break;
                case 908:
                    aka = aka & ~(one << (aElement & 0x3F));
                    break;
                case 909:
                    akb = akb & ~(one << (aElement & 0x3F));
                    break;
                case 910:
                    akc = akc & ~(one << (aElement & 0x3F));
                    break;
                case 911:
                    akd = akd & ~(one << (aElement & 0x3F));
                    break;
                case 912:
                    ake = ake & ~(one << (aElement & 0x3F));
                    break;
                case 913:
                    akf = akf & ~(one << (aElement & 0x3F));
                    break;
                case 914:
                    akg = akg & ~(one << (aElement & 0x3F));
                    break;
                case 915:
                    akh = akh & ~(one << (aElement & 0x3F));
                    break;
                case 916:
                    aki = aki & ~(one << (aElement & 0x3F));
                    break;
                case 917:
                    akj = akj & ~(one << (aElement & 0x3F));
                    break;
                case 918:
                    akk = akk & ~(one << (aElement & 0x3F));
                    break;
                case 919:
                    akl = akl & ~(one << (aElement & 0x3F));
                    break;
                case 920:
                    akm = akm & ~(one << (aElement & 0x3F));
                    break;
                case 921:
                    akn = akn & ~(one << (aElement & 0x3F));
                    break;
                case 922:
                    ako = ako & ~(one << (aElement & 0x3F));
                    break;
                case 923:
                    akp = akp & ~(one << (aElement & 0x3F));
                    break;
                case 924:
                    akq = akq & ~(one << (aElement & 0x3F));
                    break;
                case 925:
                    akr = akr & ~(one << (aElement & 0x3F));
                    break;
                case 926:
                    aks = aks & ~(one << (aElement & 0x3F));
                    break;
                case 927:
                    akt = akt & ~(one << (aElement & 0x3F));
                    break;
                case 928:
                    aku = aku & ~(one << (aElement & 0x3F));
                    break;
                case 929:
                    akv = akv & ~(one << (aElement & 0x3F));
                    break;
                case 930:
                    akw = akw & ~(one << (aElement & 0x3F));
                    break;
                case 931:
                    akx = akx & ~(one << (aElement & 0x3F));
                    break;
                case 932:
                    aky = aky & ~(one << (aElement & 0x3F));
                    break;
                case 933:
                    akz = akz & ~(one << (aElement & 0x3F));
                    break;
                case 934:
                    ala = ala & ~(one << (aElement & 0x3F));
                    break;
                case 935:
                    alb = alb & ~(one << (aElement & 0x3F));
                    break;
                case 936:
                    alc = alc & ~(one << (aElement & 0x3F));
                    break;
                case 937:
                    ald = ald & ~(one << (aElement & 0x3F));
                    break;
                case 938:
                    ale = ale & ~(one << (aElement & 0x3F));
                    break;
                case 939:
                    alf = alf & ~(one << (aElement & 0x3F));
                    break;
                case 940:
                    alg = alg & ~(one << (aElement & 0x3F));
                    break;
                case 941:
                    alh = alh & ~(one << (aElement & 0x3F));
                    break;
                case 942:
                    ali = ali & ~(one << (aElement & 0x3F));
                    break;
                case 943:
                    alj = alj & ~(one << (aElement & 0x3F));
                    break;
                case 944:
                    alk = alk & ~(one << (aElement & 0x3F));
                    break;
                case 945:
                    all = all & ~(one << (aElement & 0x3F));
                    break;
                case 946:
                    alm = alm & ~(one << (aElement & 0x3F));
                    break;
                case 947:
                    aln = aln & ~(one << (aElement & 0x3F));
                    break;
                case 948:
                    alo = alo & ~(one << (aElement & 0x3F));
                    break;
                case 949:
                    alp = alp & ~(one << (aElement & 0x3F));
                    break;
                case 950:
                    alq = alq & ~(one << (aElement & 0x3F));
                    break;
                case 951:
                    alr = alr & ~(one << (aElement & 0x3F));
                    break;
                case 952:
                    als = als & ~(one << (aElement & 0x3F));
                    break;
                case 953:
                    alt = alt & ~(one << (aElement & 0x3F));
                    break;
                case 954:
                    alu = alu & ~(one << (aElement & 0x3F));
                    break;
                case 955:
                    alv = alv & ~(one << (aElement & 0x3F));
                    break;
                case 956:
                    alw = alw & ~(one << (aElement & 0x3F));
                    break;
                case 957:
                    alx = alx & ~(one << (aElement & 0x3F));
                    break;
                case 958:
                    aly = aly & ~(one << (aElement & 0x3F));
                    break;
                case 959:
                    alz = alz & ~(one << (aElement & 0x3F));
                    break;
                case 960:
                    ama = ama & ~(one << (aElement & 0x3F));
                    break;
                case 961:
                    amb = amb & ~(one << (aElement & 0x3F));
                    break;
                case 962:
                    amc = amc & ~(one << (aElement & 0x3F));
                    break;
                case 963:
                    amd = amd & ~(one << (aElement & 0x3F));
                    break;
                case 964:
                    ame = ame & ~(one << (aElement & 0x3F));
                    break;
                case 965:
                    amf = amf & ~(one << (aElement & 0x3F));
                    break;
                case 966:
                    amg = amg & ~(one << (aElement & 0x3F));
                    break;
                case 967:
                    amh = amh & ~(one << (aElement & 0x3F));
                    break;
                case 968:
                    ami = ami & ~(one << (aElement & 0x3F));
                    break;
                case 969:
                    amj = amj & ~(one << (aElement & 0x3F));
                    break;
                case 970:
                    amk = amk & ~(one << (aElement & 0x3F));
                    break;
                case 971:
                    aml = aml & ~(one << (aElement & 0x3F));
                    break;
                case 972:
                    amm = amm & ~(one << (aElement & 0x3F));
                    break;
                case 973:
                    amn = amn & ~(one << (aElement & 0x3F));
                    break;
                case 974:
                    amo = amo & ~(one << (aElement & 0x3F));
                    break;
                case 975:
                    amp = amp & ~(one << (aElement & 0x3F));
                    break;
                case 976:
                    amq = amq & ~(one << (aElement & 0x3F));
                    break;
                case 977:
                    amr = amr & ~(one << (aElement & 0x3F));
                    break;
                case 978:
                    ams = ams & ~(one << (aElement & 0x3F));
                    break;
                case 979:
                    amt = amt & ~(one << (aElement & 0x3F));
                    break;
                case 980:
                    amu = amu & ~(one << (aElement & 0x3F));
                    break;
                case 981:
                    amv = amv & ~(one << (aElement & 0x3F));
                    break;
                case 982:
                    amw = amw & ~(one << (aElement & 0x3F));
                    break;
                case 983:
                    amx = amx & ~(one << (aElement & 0x3F));
                    break;
                case 984:
                    amy = amy & ~(one << (aElement & 0x3F));
                    break;
                case 985:
                    amz = amz & ~(one << (aElement & 0x3F));
                    break;
                case 986:
                    ana = ana & ~(one << (aElement & 0x3F));
                    break;
                case 987:
                    anb = anb & ~(one << (aElement & 0x3F));
                    break;
                case 988:
                    anc = anc & ~(one << (aElement & 0x3F));
                    break;
                case 989:
                    ane = ane & ~(one << (aElement & 0x3F));
                    break;
                case 990:
                    anf = anf & ~(one << (aElement & 0x3F));
                    break;
                case 991:
                    ang = ang & ~(one << (aElement & 0x3F));
                    break;
                case 992:
                    anh = anh & ~(one << (aElement & 0x3F));
                    break;
                case 993:
                    ani = ani & ~(one << (aElement & 0x3F));
                    break;
                case 994:
                    anj = anj & ~(one << (aElement & 0x3F));
                    break;
                case 995:
                    ank = ank & ~(one << (aElement & 0x3F));
                    break;
                case 996:
                    anl = anl & ~(one << (aElement & 0x3F));
                    break;
                case 997:
                    anm = anm & ~(one << (aElement & 0x3F));
                    break;
                case 998:
                    ann = ann & ~(one << (aElement & 0x3F));
                    break;
                case 999:
                    ano = ano & ~(one << (aElement & 0x3F));
                    break;
                case 1000:
                    anp = anp & ~(one << (aElement & 0x3F));
                    break;
                case 1001:
                    anq = anq & ~(one << (aElement & 0x3F));
                    break;
                case 1002:
                    anr = anr & ~(one << (aElement & 0x3F));
                    break;
                case 1003:
                    ans = ans & ~(one << (aElement & 0x3F));
                    break;
                case 1004:
                    ant = ant & ~(one << (aElement & 0x3F));
                    break;
                case 1005:
                    anu = anu & ~(one << (aElement & 0x3F));
                    break;
                case 1006:
                    anv = anv & ~(one << (aElement & 0x3F));
                    break;
                case 1007:
                    anw = anw & ~(one << (aElement & 0x3F));
                    break;
                case 1008:
                    anx = anx & ~(one << (aElement & 0x3F));
                    break;
                case 1009:
                    any = any & ~(one << (aElement & 0x3F));
                    break;
                case 1010:
                    anz = anz & ~(one << (aElement & 0x3F));
                    break;
                case 1011:
                    aoa = aoa & ~(one << (aElement & 0x3F));
                    break;
                case 1012:
                    aob = aob & ~(one << (aElement & 0x3F));
                    break;
                case 1013:
                    aoc = aoc & ~(one << (aElement & 0x3F));
                    break;
                case 1014:
                    aod = aod & ~(one << (aElement & 0x3F));
                    break;
                case 1015:
                    aoe = aoe & ~(one << (aElement & 0x3F));
                    break;
                case 1016:
                    aof = aof & ~(one << (aElement & 0x3F));
                    break;
                case 1017:
                    aog = aog & ~(one << (aElement & 0x3F));
                    break;
                case 1018:
                    aoh = aoh & ~(one << (aElement & 0x3F));
                    break;
                case 1019:
                    aoi = aoi & ~(one << (aElement & 0x3F));
                    break;
                case 1020:
                    aoj = aoj & ~(one << (aElement & 0x3F));
                    break;
                case 1021:
                    aok = aok & ~(one << (aElement & 0x3F));
                    break;
                case 1022:
                    aol = aol & ~(one << (aElement & 0x3F));
                    break;
                case 1023:
                    aom = aom & ~(one << (aElement & 0x3F));
                    break;
                // Reached for codes of 65536 or more and for every negative code, through the uint
                // cast. For example, 65536 / 64 = 1024, which has no case.
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }
    }
}
