using System.Runtime.InteropServices;

namespace TalteNia
{
	/// <summary>
	/// The set's 1024 storage words, in element order (word k holds elements 64*k to 64*k+63), and
	/// the membership, equality and intersection that the other pieces use. The words are the only
	/// fields and are declared here in that order, so the operators walk them as one block.
	/// </summary>
	[StructLayout(LayoutKind.Sequential)]
	internal partial struct CharSet
	{
		ulong aq, ar, at, au, av, aw, ax, ay, az, ba, bb, bc, bd, be, bf, bg;
		ulong bh, bi, bj, bk, bl, bm, bn, bo, bp, bq, br, bs, bt, bu, bv, bw;
		ulong bx, bz, ca, cb, cc, cd, ce, cf, cg, ci, cj, ck, cl, cm, cn, co;
		ulong cp, cq, cr, cs, ct, cu, cv, cw, cx, cy, cz, da, db, dc, dd, de;
		ulong df, dg, dh, di, dj, dk, dl, dm, dn, dp, dq, dr, ds, dt, du, dv;
		ulong dw, dx, dy, dz, ea, eb, ec, ed, ee, ef, eg, eh, ei, ej, ek, el;
		ulong em, en, eo, ep, eq, er, es, et, eu, ev, ew, ex, ey, ez, fa, fb;
		ulong fc, fd, fe, ff, fg, fh, fi, fj, fk, fl, fm, fn, fo, fp, fq, fr;
		ulong fs, ft, fu, fv, fw, fx, fy, fz, ga, gb, gc, gd, ge, gf, gg, gh;
		ulong gi, gj, gk, gl, gm, gn, go, gp, gq, gr, gs, gt, gu, gv, gw, gx;
		ulong gy, gz, ha, hb, hd, he, hf, hg, hh, hi, hj, hk, hl, hm, hn, ho;
		ulong hp, hq, hr, hs, ht, hu, hv, hw, hx, hy, hz, ia, ib, ic, id, ie;
		ulong ig, ih, ii, ij, ik, il, im, io, ip, iq, ir, it, iu, iv, iw, ix;
		ulong iy, iz, ja, jb, jc, jd, je, jf, jg, jh, ji, jj, jk, jl, jm, jn;
		ulong jo, jp, jq, jr, js, jt, ju, jv, jw, jx, jy, jz, ka, kb, kc, kd;
		ulong ke, kf, kg, kh, ki, kj, kk, kl, km, kn, ko, kp, kq, kr, ks, kt;
		ulong ku, kv, kw, kx, ky, kz, la, lb, lc, ld, le, lf, lg, lh, li, lj;
		ulong lk, ll, lm, ln, lo, lp, lq, lr, ls, lt, lu, lv, lw, lx, ly, lz;
		ulong ma, mb, mc, md, me, mf, mg, mh, mi, mj, mk, ml, mm, mn, mo, mq;
		ulong mr, ms, mt, mu, mv, mw, mx, my, mz, na, nb, nc, nd, ne, nf, ng;
		ulong nh, ni, nj, nk, nl, nm, nn, no, np, nq, nr, ns, nt, nu, nv, nw;
		ulong nx, ny, nz, oa, ob, oc, od, oe, of, og, oh, oi, oj, ok, ol, om;
		ulong oo, op, oq, os, ot, ou, ov, ow, ox, oy, oz, pa, pb, pc, pd, pe;
		ulong pf, pg, ph, pi, pj, pk, pl, pm, pn, po, pp, pq, pr, ps, pt, pu;
		ulong pv, pw, px, py, pz, qa, qb, qc, qd, qe, qf, qg, qh, qi, qj, qk;
		ulong ql, qm, qn, qo, qp, qq, qr, qs, qt, qu, qv, qw, qx, qy, qz, ra;
		ulong rb, rc, rd, re, rf, rg, rh, ri, rj, rk, rl, rm, rn, ro, rp, rq;
		ulong rr, rs, rt, ru, rv, rw, rx, ry, rz, sa, sb, sc, sd, se, sf, sg;
		ulong sh, si, sj, sk, sl, sm, sn, so, sp, sq, sr, ss, st, su, sv, sw;
		ulong sx, sy, sz, ta, tb, tc, td, te, tf, tg, th, ti, tj, tk, tl, tm;
		ulong tn, to, tp, tq, tr, ts, tt, tu, tv, tw, tx, ty, tz, ua, ub, uc;
		ulong ud, ue, uf, ug, uh, ui, uj, uk, ul, um, un, uo, up, uq, ur, us;
		ulong ut, uu, uv, uw, ux, uy, uz, va, vb, vc, vd, ve, vf, vg, vh, vi;
		ulong vj, vk, vl, vm, vn, vo, vp, vq, vr, vs, vt, vu, vv, vw, vx, vy;
		ulong vz, wa, wb, wc, wd, we, wf, wg, wh, wi, wj, wk, wl, wm, wn, wo;
		ulong wp, wq, wr, ws, wt, wu, wv, ww, wx, wy, wz, xa, xb, xc, xd, xe;
		ulong xf, xg, xh, xi, xj, xk, xl, xm, xn, xo, xp, xq, xr, xs, xt, xu;
		ulong xv, xw, xx, xy, xz, ya, yb, yc, yd, ye, yf, yg, yh, yi, yj, yk;
		ulong yl, ym, yn, yo, yp, yq, yr, ys, yt, yu, yv, yw, yx, yy, yz, za;
		ulong zb, zc, zd, ze, zf, zg, zh, zi, zj, zk, zl, zm, zn, zo, zp, zq;
		ulong zr, zs, zt, zu, zv, zw, zx, zy, zz, aaa, aab, aac, aad, aae, aaf, aag;
		ulong aah, aai, aaj, aak, aal, aam, aan, aao, aap, aaq, aar, aas, aat, aau, aav, aaw;
		ulong aax, aay, aaz, aba, abb, abc, abd, abe, abf, abg, abh, abi, abj, abk, abl, abm;
		ulong abn, abo, abp, abq, abr, pelsania, abt, abu, abv, abw, abx, aby, abz, aca, acb, acc;
		ulong acd, ace, acf, acg, ach, aci, acj, ack, acl, acm, acn, aco, acp, acq, acr, acs;
		ulong act, acu, acv, acw, acx, acy, acz, ada, adb, adc, ade, adf, adg, adh, adi, adj;
		ulong adk, adl, adm, adn, ado, adp, adq, adr, ads, adt, adu, adv, adw, adx, ady, adz;
		ulong aea, aeb, aec, aed, aee, aef, aeg, aeh, aei, aej, aek, ael, aem, aen, aeo, aep;
		ulong aeq, aer, aes, aet, aeu, aev, aew, aex, aey, aez, afa, afb, afc, afd, afe, aff;
		ulong afg, afh, afi, afj, afk, afl, afm, afn, afo, afp, afq, afr, afs, aft, afu, afv;
		ulong afw, afx, afy, afz, aga, agb, agc, agd, age, agf, agg, agh, agi, agj, agk, agl;
		ulong agm, agn, ago, agp, agq, agr, ags, agt, agu, agv, agw, agx, agy, agz, aha, ahb;
		ulong ahc, ahd, ahe, ahf, ahg, ahh, ahi, ahj, ahk, ahl, ahm, ahn, aho, ahp, ahq, ahr;
		ulong ahs, aht, ahu, ahv, ahw, ahx, ahy, ahz, aia, aib, aic, aid, aie, aif, aig, aih;
		ulong aii, aij, aik, ail, aim, ain, aio, aip, aiq, air, ais, ait, aiu, aiv, aiw, aix;
		ulong aiy, aiz, aja, ajb, ajc, ajd, aje, ajf, ajg, ajh, aji, ajj, ajk, ajl, ajm, ajn;
		ulong ajo, ajp, ajq, ajr, ajs, ajt, aju, ajv, ajw, ajx, ajy, ajz, aka, akb, akc, akd;
		ulong ake, akf, akg, akh, aki, akj, akk, akl, akm, akn, ako, akp, akq, akr, aks, akt;
		ulong aku, akv, akw, akx, aky, akz, ala, alb, alc, ald, ale, alf, alg, alh, ali, alj;
		ulong alk, all, alm, aln, alo, alp, alq, alr, als, alt, alu, alv, alw, alx, aly, alz;
		ulong ama, amb, amc, amd, ame, amf, amg, amh, ami, amj, amk, aml, amm, amn, amo, amp;
		ulong amq, amr, ams, amt, amu, amv, amw, amx, amy, amz, ana, anb, anc, ane, anf, ang;
		ulong anh, ani, anj, ank, anl, anm, ann, ano, anp, anq, anr, ans, ant, anu, anv, anw;
		ulong anx, any, anz, aoa, aob, aoc, aod, aoe, aof, aog, aoh, aoi, aoj, aok, aol, aom;

		/// <summary>True when aElement (0 to 65535) is in aSource.</summary>
		public static unsafe bool op_In(int aElement, CharSet aSource)
		{
			if ((uint)aElement > 65535)
				return false;
			ulong* Words = (ulong*)&aSource;
			return ((Words[aElement >> 6] >> (aElement & 63)) & 1) != 0;
		}

		public static unsafe bool operator ==(CharSet aFirst, CharSet aSecond)
		{
			ulong* A = (ulong*)&aFirst, B = (ulong*)&aSecond;
			for (int I = 0; I < 1024; I++)
				if (A[I] != B[I])
					return false;
			return true;
		}

		/// <summary>The intersection of the two sets.</summary>
		public static unsafe CharSet operator *(CharSet aFirst, CharSet aSecond)
		{
			ulong* A = (ulong*)&aFirst, B = (ulong*)&aSecond;
			for (int I = 0; I < 1024; I++)
				A[I] &= B[I];
			return aFirst;
		}
	}
}
