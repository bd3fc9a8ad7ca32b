/*
 * Stand-in for the vendor's electronic-invoice device driver (NISEC_DZFP.dll and Einv\EinvUtil.dll),
 * written for this project: the ten functions misalia's NisecTaxCardService imports, each computing
 * its reply from its input and the device state. No network: svrIp/svrPort are only recorded.
 *
 * Calling shape (all of them): strings in, an output buffer `out` whose capacity in bytes is *size;
 * the reply is written NUL-terminated and *size is set to its length. Returns 0 when the device
 * answers 0000, else the device's error code (the same code stands in <returncode>). A reply that
 * does not fit leaves `out` empty, sets *size to the length needed and returns 9001.
 *
 * State: the text file named by NISEC_DEVICE_FILE, else nisec_device.txt beside this library
 * (created with a fresh device on first use). Read before and written after every call, one
 * `key=value` a line:
 *   nsrsbh, nsrmc, skpbh (device number), skppin (device password), capin (certificate password),
 *   bspbh (version), sksbdqrq (expiry date yyyy-MM-dd), server (last svrIp:svrPort), lxxe (offline
 *   amount limit), lxsx (offline hours), scjzrq (lock date yyyy-MM-dd, empty: none), csrq (last
 *   report), hxrq (last write-back), cbzt (1: reported, waiting for write-back),
 *   volume=fpdm|start number|count|used                      one line per volume in stock
 *   invoice=fpdm|fphm|kplx|hjje|hjse|jshj|kprq|sczt|cbbz|hcbz|yfpdm|yfphm|fpqqlsh|gmf_nsrsbh|gmf_mc
 *     kplx 0 blue 1 red; sczt 0 not uploaded, 1 uploaded, 2 accepted; cbbz 1 reported; hcbz 1 reversed.
 *
 * Replies: <returndata><returncode/><returnmsg/>...</returndata>; the issue reply is
 * <Fpxx><Zsxx>code, msg, empty Sjh</Zsxx><Fpsj>"InputInvs":echo,"Invs":<Inv>...</Inv></Fpsj></Fpxx>.
 * Codes: 1001 device password, 1002 certificate password, 1003 tax number or device number,
 * 1004 security code refused (setaqm verifies no code), 2001 stock empty, 2002 original invoice
 * missing or not blue, 2003 already reversed, 2004 invoice not found, 2005 red amount over the
 * original, 2006 serial number used, 2007 offline limit, 2008 locked (report and write back),
 * 2009 invoices not uploaded, 2010 nothing reported to write back, 2012 volume already in stock,
 * 3001 bad request, 9001 buffer.
 *
 * Build: gcc -shared -fPIC -O2 -o libnisec_dzfp.so nisec_dzfp.c
 */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <pthread.h>
#include <stdarg.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <time.h>

#define MAXVOL 100
#define MAXINV 5000
#define S 256

typedef struct { char fpdm[16]; long start, count, used; } Volume;
typedef struct {
    char fpdm[16], fphm[16], kplx[4], kprq[24], yfpdm[16], yfphm[16], fpqqlsh[64], gmf_nsrsbh[32], gmf_mc[S];
    long hjje, hjse, jshj; /* in cents */
    int sczt, cbbz, hcbz;
} Invoice;
typedef struct {
    char nsrsbh[32], nsrmc[S], skpbh[32], skppin[32], capin[32], bspbh[16], sksbdqrq[16], server[S];
    char lxsx[16], scjzrq[16], csrq[24], hxrq[24];
    long lxxe;
    int cbzt, nvol, ninv;
    Volume vol[MAXVOL];
    Invoice inv[MAXINV];
} Device;

static Device dev;
static pthread_mutex_t lock = PTHREAD_MUTEX_INITIALIZER;
static char reply[1 << 20];
static size_t rlen;

/* ---- small helpers ---- */

static void put(const char *fmt, ...)
{
    va_list ap;
    va_start(ap, fmt);
    int n = vsnprintf(reply + rlen, sizeof reply - rlen, fmt, ap);
    va_end(ap);
    if (n > 0) rlen = (rlen + n < sizeof reply) ? rlen + n : sizeof reply - 1;
}

/* Appends <tag>value</tag> with & < > escaped. */
static void el(const char *tag, const char *v)
{
    put("<%s>", tag);
    for (; v && *v; v++) {
        if (*v == '&') put("&amp;"); else if (*v == '<') put("&lt;"); else if (*v == '>') put("&gt;");
        else put("%c", *v);
    }
    put("</%s>", tag);
}

static void money(char *buf, long cents)
{
    sprintf(buf, "%s%ld.%02ld", cents < 0 ? "-" : "", labs(cents) / 100, labs(cents) % 100);
}

static void elm(const char *tag, long cents) { char b[32]; money(b, cents); el(tag, b); }

static long cents(const char *s)
{
    int neg = (*s == '-');
    if (neg) s++;
    long v = atol(s) * 100;
    const char *d = strchr(s, '.');
    if (d && d[1]) v += (d[1] - '0') * 10 + (d[2] ? d[2] - '0' : 0);
    return neg ? -v : v;
}

static void now(char *buf, const char *fmt) { time_t t = time(NULL); strftime(buf, 24, fmt, localtime(&t)); }

/* '|' and line breaks become blanks, so a value stays one field of the state file. */
static void clean(char *s)
{
    for (; *s; s++) if (*s == '|' || *s == '\n' || *s == '\r') *s = ' ';
}

static void setf(char *dst, const char *src, size_t n)
{
    snprintf(dst, n, "%s", src ? src : "");
    clean(dst);
}

/* Text of the first <tag>, <tag attr..> or <tag/> in xml (CDATA and entities undone); 1 if found. */
static int tagval(const char *xml, const char *tag, char *out, size_t n)
{
    size_t tl = strlen(tag), k = 0;
    const char *p = xml;
    out[0] = 0;
    while (p && (p = strchr(p, '<')) != NULL) {
        p++;
        if (strncmp(p, tag, tl) || (p[tl] != '>' && p[tl] != ' ' && p[tl] != '/')) continue;
        const char *s = strchr(p, '>'), *e;
        char close[64];
        if (!s) return 0;
        if (s[-1] == '/') return 1;
        snprintf(close, sizeof close, "</%s>", tag);
        if (!(e = strstr(++s, close))) return 0;
        if (!strncmp(s, "<![CDATA[", 9)) {
            const char *ce = strstr(s += 9, "]]>");
            if (ce && ce < e) e = ce;
        }
        while (s < e && k + 1 < n) {
            if (!strncmp(s, "&amp;", 5)) { out[k++] = '&'; s += 5; }
            else if (!strncmp(s, "&lt;", 4)) { out[k++] = '<'; s += 4; }
            else if (!strncmp(s, "&gt;", 4)) { out[k++] = '>'; s += 4; }
            else out[k++] = *s++;
        }
        out[k] = 0;
        return 1;
    }
    return 0;
}

static int digits(const char *s, int n1, int n2)
{
    int n = (int)strlen(s);
    for (const char *p = s; *p; p++) if (*p < '0' || *p > '9') return 0;
    return n == n1 || n == n2;
}

/* ---- state file ---- */

static void path(char *buf, size_t n)
{
    const char *env = getenv("NISEC_DEVICE_FILE");
    Dl_info info;
    if (env && *env) { snprintf(buf, n, "%s", env); return; }
    if (dladdr((void *)path, &info) && info.dli_fname && strrchr(info.dli_fname, '/'))
        snprintf(buf, n, "%.*s/nisec_device.txt", (int)(strrchr(info.dli_fname, '/') - info.dli_fname), info.dli_fname);
    else
        snprintf(buf, n, "nisec_device.txt");
}

static void save(void)
{
    char p[1024], a[32], b[32], c[32];
    path(p, sizeof p);
    FILE *f = fopen(p, "w");
    if (!f) return;
    money(a, dev.lxxe);
    fprintf(f, "# NISEC device stand-in state\nnsrsbh=%s\nnsrmc=%s\nskpbh=%s\nskppin=%s\ncapin=%s\nbspbh=%s\n"
            "sksbdqrq=%s\nserver=%s\nlxxe=%s\nlxsx=%s\nscjzrq=%s\ncsrq=%s\nhxrq=%s\ncbzt=%d\n",
            dev.nsrsbh, dev.nsrmc, dev.skpbh, dev.skppin, dev.capin, dev.bspbh, dev.sksbdqrq, dev.server, a, dev.lxsx,
            dev.scjzrq, dev.csrq, dev.hxrq, dev.cbzt);
    for (int i = 0; i < dev.nvol; i++)
        fprintf(f, "volume=%s|%08ld|%ld|%ld\n", dev.vol[i].fpdm, dev.vol[i].start, dev.vol[i].count, dev.vol[i].used);
    for (int i = 0; i < dev.ninv; i++) {
        Invoice *v = &dev.inv[i];
        money(a, v->hjje); money(b, v->hjse); money(c, v->jshj);
        fprintf(f, "invoice=%s|%s|%s|%s|%s|%s|%s|%d|%d|%d|%s|%s|%s|%s|%s\n", v->fpdm, v->fphm, v->kplx, a, b, c,
                v->kprq, v->sczt, v->cbbz, v->hcbz, v->yfpdm, v->yfphm, v->fpqqlsh, v->gmf_nsrsbh, v->gmf_mc);
    }
    fclose(f);
}

/* Splits a '|' line into at most n fields in place. */
static int split(char *s, char **f, int n)
{
    int k = 0;
    f[k++] = s;
    for (; *s && k < n; s++) if (*s == '|') { *s = 0; f[k++] = s + 1; }
    return k;
}

static void load(void)
{
    char p[1024], line[2048], *f[15];
    path(p, sizeof p);
    memset(&dev, 0, sizeof dev);
    FILE *fp = fopen(p, "r");
    if (!fp) {  /* a fresh device: identity, passwords, one volume */
        strcpy(dev.nsrsbh, "911100000000000000"); strcpy(dev.nsrmc, "示例电子发票企业");
        strcpy(dev.skpbh, "499000100001"); strcpy(dev.skppin, "88888888"); strcpy(dev.capin, "12345678");
        strcpy(dev.bspbh, "1.0"); strcpy(dev.sksbdqrq, "2099-12-31"); strcpy(dev.lxsx, "720"); dev.lxxe = 10000000;
        dev.vol[0] = (Volume){ "011001900111", 1, 100, 0 }; dev.nvol = 1;
        save();
        return;
    }
    while (fgets(line, sizeof line, fp)) {
        line[strcspn(line, "\r\n")] = 0;
        char *v = strchr(line, '=');
        if (line[0] == '#' || !v) continue;
        *v++ = 0;
        if (!strcmp(line, "nsrsbh")) setf(dev.nsrsbh, v, 32);
        else if (!strcmp(line, "nsrmc")) setf(dev.nsrmc, v, S);
        else if (!strcmp(line, "skpbh")) setf(dev.skpbh, v, 32);
        else if (!strcmp(line, "skppin")) setf(dev.skppin, v, 32);
        else if (!strcmp(line, "capin")) setf(dev.capin, v, 32);
        else if (!strcmp(line, "bspbh")) setf(dev.bspbh, v, 16);
        else if (!strcmp(line, "sksbdqrq")) setf(dev.sksbdqrq, v, 16);
        else if (!strcmp(line, "server")) setf(dev.server, v, S);
        else if (!strcmp(line, "lxxe")) dev.lxxe = cents(v);
        else if (!strcmp(line, "lxsx")) setf(dev.lxsx, v, 16);
        else if (!strcmp(line, "scjzrq")) setf(dev.scjzrq, v, 16);
        else if (!strcmp(line, "csrq")) setf(dev.csrq, v, 24);
        else if (!strcmp(line, "hxrq")) setf(dev.hxrq, v, 24);
        else if (!strcmp(line, "cbzt")) dev.cbzt = atoi(v);
        else if (!strcmp(line, "volume") && dev.nvol < MAXVOL && split(v, f, 4) == 4) {
            Volume *o = &dev.vol[dev.nvol++];
            setf(o->fpdm, f[0], 16); o->start = atol(f[1]); o->count = atol(f[2]); o->used = atol(f[3]);
        } else if (!strcmp(line, "invoice") && dev.ninv < MAXINV && split(v, f, 15) == 15) {
            Invoice *o = &dev.inv[dev.ninv++];
            setf(o->fpdm, f[0], 16); setf(o->fphm, f[1], 16); setf(o->kplx, f[2], 4);
            o->hjje = cents(f[3]); o->hjse = cents(f[4]); o->jshj = cents(f[5]); setf(o->kprq, f[6], 24);
            o->sczt = atoi(f[7]); o->cbbz = atoi(f[8]); o->hcbz = atoi(f[9]); setf(o->yfpdm, f[10], 16);
            setf(o->yfphm, f[11], 16); setf(o->fpqqlsh, f[12], 64); setf(o->gmf_nsrsbh, f[13], 32); setf(o->gmf_mc, f[14], S);
        }
    }
    fclose(fp);
}

/* ---- call frame: lock, load, check, reply, save, copy out ---- */

static const char *message(int code)
{
    switch (code) {
    case 0: return "成功";
    case 1001: return "税控设备口令错误";
    case 1002: return "证书口令错误";
    case 1003: return "纳税人识别号或设备编号与税控设备不符";
    case 1004: return "安全码校验失败";
    case 2001: return "无可用发票，请先购票";
    case 2002: return "原蓝字发票不存在";
    case 2003: return "原蓝字发票已红冲";
    case 2004: return "发票不存在";
    case 2005: return "红冲金额超过原发票金额";
    case 2006: return "发票请求流水号已使用";
    case 2007: return "超过离线开票限额，请上传发票";
    case 2008: return "已到锁死期，请抄报并回写监控数据";
    case 2009: return "有未上传的发票，请先上传";
    case 2010: return "未抄报，无监控数据可回写";
    case 2012: return "发票段已在库存中";
    default: return "请求报文格式错误";
    }
}

static void begin(void) { pthread_mutex_lock(&lock); load(); rlen = 0; }

/* Opens the usual reply: <returndata><returncode/><returnmsg/>; the caller adds fields and closes. */
static void head(int code, const char *msg)
{
    put("<returndata><returncode>%04d</returncode>", code);
    el("returnmsg", msg ? msg : message(code));
}

static int finish(int code, char *out, int *size, int changed)
{
    int r = code;
    if (changed) save();
    if (!out || !size || (int)rlen + 1 > *size) {
        if (out && size && *size > 0) out[0] = 0;
        r = 9001;
    } else {
        memcpy(out, reply, rlen + 1);
    }
    if (size) *size = (int)rlen;
    pthread_mutex_unlock(&lock);
    return r;
}

static int fail(int code, char *out, int *size)
{
    head(code, NULL);
    put("</returndata>");
    return finish(code, out, size, 0);
}

/* Identity and device password; certificate password too when capin is given. */
static int check(const char *nsrsbh, const char *skpbh, const char *skppin, const char *capin)
{
    if (!nsrsbh || !skpbh || strcmp(nsrsbh, dev.nsrsbh) || strcmp(skpbh, dev.skpbh)) return 1003;
    if (!skppin || strcmp(skppin, dev.skppin)) return 1001;
    if (capin && strcmp(capin, dev.capin)) return 1002;
    return 0;
}

/* A request naming a device (<taxdiscno>) must name this one. */
static int disc(const char *xml)
{
    char t[64];
    return (tagval(xml, "taxdiscno", t, sizeof t) && *t && strcmp(t, dev.skpbh)) ? 1003 : 0;
}

static void record(const char *svrIp, const char *svrPort)
{
    char s[S];
    snprintf(s, sizeof s, "%s:%s", svrIp ? svrIp : "", svrPort ? svrPort : "");
    setf(dev.server, s, S);
}

static Invoice *find(const char *fpdm, const char *fphm)
{
    for (int i = 0; i < dev.ninv; i++)
        if (!strcmp(dev.inv[i].fpdm, fpdm) && !strcmp(dev.inv[i].fphm, fphm)) return &dev.inv[i];
    return NULL;
}

static void invoice_fields(const Invoice *v)
{
    el("fpdm", v->fpdm); el("fphm", v->fphm); el("kplx", v->kplx); el("kprq", v->kprq);
    el("fpqqlsh", v->fpqqlsh); el("gmf_nsrsbh", v->gmf_nsrsbh); el("gmf_mc", v->gmf_mc);
    elm("hjje", v->hjje); elm("hjse", v->hjse); elm("jshj", v->jshj);
    el("yfp_dm", v->yfpdm); el("yfp_hm", v->yfphm);
    put("<hcbz>%d</hcbz><sczt>%d</sczt><cbbz>%d</cbbz>", v->hcbz, v->sczt, v->cbbz);
}

/* ---- the exported functions ---- */

/* Imports the security code carried in <BJDM>: a licence check, so the stand-in verifies no code and
 * refuses every one. */
int setaqm(const char *inXml, char *out, int *size)
{
    (void)inXml;
    begin();
    return fail(1004, out, size);
}

/* Device status: identity, clock, monitoring data, stock and upload counts. */
int getCardStatus(const char *nsrsbh, const char *skpbh, const char *skppin, char *out, int *size)
{
    char t[24];
    long left = 0;
    int unsent = 0, code;
    begin();
    if ((code = check(nsrsbh, skpbh, skppin, NULL))) return fail(code, out, size);
    for (int i = 0; i < dev.nvol; i++) left += dev.vol[i].count - dev.vol[i].used;
    for (int i = 0; i < dev.ninv; i++) unsent += dev.inv[i].sczt == 0;
    head(0, "查询成功");
    el("nsrsbh", dev.nsrsbh); el("nsrmc", dev.nsrmc); el("jqbh", dev.skpbh);
    el("bspbh", dev.bspbh); el("sksbdqrq", dev.sksbdqrq);
    el("scjzrq", dev.scjzrq); el("lxsx", dev.lxsx); elm("lxxe", dev.lxxe); elm("dzkpxe", dev.lxxe);
    now(t, "%Y-%m-%d %H:%M:%S"); el("ssrq", t); el("csqsrq", dev.csrq);
    put("<cbzt>%d</cbzt><syfs>%ld</syfs><wscfs>%d</wscfs></returndata>", dev.cbzt, left, unsent);
    return finish(0, out, size, 0);
}

/* Stock of invoice volumes (Einv\EinvUtil.dll). */
int queryVolume(const char *nsrsbh, const char *skpbh, const char *skppin, char *out, int *size)
{
    long left = 0;
    int code;
    begin();
    if ((code = check(nsrsbh, skpbh, skppin, NULL))) return fail(code, out, size);
    for (int i = 0; i < dev.nvol; i++) left += dev.vol[i].count - dev.vol[i].used;
    head(0, "查询成功");
    el("nsrsbh", dev.nsrsbh); el("skpbh", dev.skpbh);
    put("<syfs>%ld</syfs><volumes>", left);
    for (int i = 0; i < dev.nvol; i++) {
        Volume *v = &dev.vol[i];
        char next[16] = "";  /* the number the next issue takes from this volume, empty when used up */
        if (v->used < v->count) sprintf(next, "%08ld", v->start + v->used);
        put("<volume><fpdm>%s</fpdm><qshm>%08ld</qshm><zzhm>%08ld</zzhm><fpfs>%ld</fpfs><syfs>%ld</syfs><dqhm>%s</dqhm></volume>",
            v->fpdm, v->start, v->start + v->count - 1, v->count, v->count - v->used, next);
    }
    put("</volumes></returndata>");
    return finish(0, out, size, 0);
}

/* Issues the next number of the stock for a blue (kplx 0) or red (kplx 1, against yfp_dm/yfp_hm) invoice. */
int fpkj_dzfp(const char *nsrsbh, const char *skpbh, const char *skppin, const char *capin, const char *inXml,
              char *out, int *size)
{
    const char *x = inXml ? inXml : "";
    char lsh[64], kplx[8], je[32], se[32], hj[32], xsf[32], t[24], day[16];
    Invoice n, *orig = NULL;
    Volume *v = NULL;
    int code;
    begin();
    code = check(nsrsbh, skpbh, skppin, capin);
    memset(&n, 0, sizeof n);
    if (!code && (!tagval(x, "fpqqlsh", lsh, sizeof lsh) || !*lsh || !tagval(x, "kplx", kplx, sizeof kplx)
                  || (strcmp(kplx, "0") && strcmp(kplx, "1")) || !tagval(x, "jshj", hj, sizeof hj) || !*hj))
        code = 3001;
    if (!code && tagval(x, "xsf_nsrsbh", xsf, sizeof xsf) && *xsf && strcmp(xsf, dev.nsrsbh)) code = 1003;
    now(day, "%Y-%m-%d");
    if (!code && *dev.scjzrq && strcmp(day, dev.scjzrq) > 0) code = 2008;
    for (int i = 0; !code && i < dev.ninv; i++) if (!strcmp(dev.inv[i].fpqqlsh, lsh)) code = 2006;
    if (!code) {
        tagval(x, "hjje", je, sizeof je); tagval(x, "hjse", se, sizeof se);
        setf(n.fpqqlsh, lsh, 64); setf(n.kplx, kplx, 4);
        n.hjje = cents(je); n.hjse = cents(se); n.jshj = cents(hj);
        tagval(x, "gmf_nsrsbh", n.gmf_nsrsbh, 32); tagval(x, "gmf_mc", n.gmf_mc, S);
        clean(n.gmf_nsrsbh); clean(n.gmf_mc);
        if (kplx[0] == '1') {
            tagval(x, "yfp_dm", n.yfpdm, 16); tagval(x, "yfp_hm", n.yfphm, 16);
            orig = find(n.yfpdm, n.yfphm);
            if (!orig || strcmp(orig->kplx, "0")) code = 2002;
            else if (orig->hcbz) code = 2003;
            else if (n.jshj >= 0) code = 3001;
            else if (-n.jshj > orig->jshj) code = 2005;
        } else if (n.jshj <= 0) {
            code = 3001;
        }
    }
    if (!code && n.jshj > 0) {
        long offline = n.jshj;
        for (int i = 0; i < dev.ninv; i++) if (!dev.inv[i].sczt && dev.inv[i].jshj > 0) offline += dev.inv[i].jshj;
        if (offline > dev.lxxe) code = 2007;
    }
    for (int i = 0; !code && !v && i < dev.nvol; i++) if (dev.vol[i].used < dev.vol[i].count) v = &dev.vol[i];
    if (!code && (!v || dev.ninv >= MAXINV)) code = 2001;
    put("<Fpxx><Zsxx><returncode>%04d</returncode>", code);
    el("returnmsg", message(code));
    put("<Sjh></Sjh></Zsxx><Fpsj>");
    if (code) {
        put("</Fpsj></Fpxx>");
        return finish(code, out, size, 0);
    }
    setf(n.fpdm, v->fpdm, 16);
    sprintf(n.fphm, "%08ld", v->start + v->used++);
    now(t, "%Y-%m-%d %H:%M:%S"); setf(n.kprq, t, 24);
    if (orig) orig->hcbz = 1;
    dev.inv[dev.ninv++] = n;
    /* The request is echoed under "InputInvs", the issued invoice follows under "Invs". */
    put("\"InputInvs\":<Inv>"); el("Fpqqlsh", n.fpqqlsh); put("</Inv>,\"Invs\":<Inv>");
    el("Fpqqlsh", n.fpqqlsh); el("Kplx", n.kplx); el("Fpdm", n.fpdm); el("Fphm", n.fphm); el("Kprq", n.kprq);
    elm("Hjje", n.hjje); elm("Hjse", n.hjse); elm("Jshj", n.jshj); el("Yfpdm", n.yfpdm); el("Yfphm", n.yfphm);
    put("</Inv></Fpsj></Fpxx>");
    return finish(0, out, size, 1);
}

/* One recorded invoice by code and number. */
int getDzfpxx(const char *nsrsbh, const char *skpbh, const char *skppin, const char *fpdm, const char *fphm,
              char *out, int *size)
{
    Invoice *v;
    int code;
    begin();
    if ((code = check(nsrsbh, skpbh, skppin, NULL))) return fail(code, out, size);
    if (!(v = find(fpdm ? fpdm : "", fphm ? fphm : ""))) return fail(2004, out, size);
    head(0, "查询成功");
    put("<fpxx>"); invoice_fields(v); put("</fpxx></returndata>");
    return finish(0, out, size, 0);
}

/* Adds the volumes of business/body/buyinvoice/volume (fpdm, fphmq, fphmz, fpsl) to the stock. */
int buyInvoice(const char *nsrsbh, const char *skpbh, const char *skppin, const char *capin, const char *svrIp,
               const char *svrPort, const char *inXml, char *out, int *size)
{
    const char *p = inXml ? inXml : "";
    char one[1024], dm[32], q[32], z[32], sl[32];
    long total = 0;
    int code, before;
    begin();
    if ((code = check(nsrsbh, skpbh, skppin, capin))) return fail(code, out, size);
    before = dev.nvol;
    while ((p = strstr(p, "<volume>")) != NULL) {
        const char *e = strstr(p, "</volume>");
        if (!e) break;
        snprintf(one, sizeof one, "%.*s", (int)(e - p), p);
        p = e;
        tagval(one, "fpdm", dm, sizeof dm); tagval(one, "fphmq", q, sizeof q);
        tagval(one, "fphmz", z, sizeof z); tagval(one, "fpsl", sl, sizeof sl);
        long start = atol(q), count = atol(sl);
        if (!digits(dm, 10, 12) || !digits(q, 8, 8) || count <= 0 || (*z && atol(z) != start + count - 1)
            || dev.nvol >= MAXVOL) { code = 3001; break; }
        for (int i = 0; i < dev.nvol; i++)
            if (!strcmp(dev.vol[i].fpdm, dm) && start < dev.vol[i].start + dev.vol[i].count
                && dev.vol[i].start < start + count) code = 2012;
        if (code) break;
        dev.vol[dev.nvol++] = (Volume){ "", start, count, 0 };
        setf(dev.vol[dev.nvol - 1].fpdm, dm, 16);
        total += count;
    }
    if (!code && dev.nvol == before) code = 3001;
    if (code) { dev.nvol = before; return fail(code, out, size); }
    record(svrIp, svrPort);
    snprintf(one, sizeof one, "网络购票完成，发票数量%ld", total);
    head(0, one);
    el("taxdiscno", dev.skpbh);
    for (int i = before; i < dev.nvol; i++)
        put("<volume><fpdm>%s</fpdm><qshm>%08ld</qshm><zzhm>%08ld</zzhm><fpfs>%ld</fpfs></volume>", dev.vol[i].fpdm,
            dev.vol[i].start, dev.vol[i].start + dev.vol[i].count - 1, dev.vol[i].count);
    put("</returndata>");
    return finish(0, out, size, 1);
}

/* Uploads the invoices not yet uploaded (at most <fpzs> when that is a positive number). */
int fpsc_dzfp(const char *nsrsbh, const char *skpbh, const char *skppin, const char *capin, const char *svrIp,
              const char *svrPort, const char *inXml, char *out, int *size)
{
    char fpzs[32], zs[8192] = "";
    int code, limit, n = 0, first = -1;
    begin();
    if ((code = check(nsrsbh, skpbh, skppin, capin))) return fail(code, out, size);
    tagval(inXml ? inXml : "", "fpzs", fpzs, sizeof fpzs);
    limit = atoi(fpzs) > 0 ? atoi(fpzs) : MAXINV;
    for (int i = 0; i < dev.ninv && n < limit; i++) {
        if (dev.inv[i].sczt) continue;
        dev.inv[i].sczt = 1;
        if (first < 0) first = i;
        if (strlen(zs) + 40 < sizeof zs)
            sprintf(zs + strlen(zs), "%s%s:%s", n ? ";" : "", dev.inv[i].fpdm, dev.inv[i].fphm);
        n++;
    }
    record(svrIp, svrPort);
    /* zs: the uploaded code:number list, or 2 when there was nothing to upload. */
    snprintf(fpzs, sizeof fpzs, "上传发票%d份", n);
    head(0, n ? fpzs : "无待上传发票");
    el("zs", n ? zs : "2");
    if (n) {
        put("<fphm>%ld</fphm><returnitem>", atol(dev.inv[first].fphm));
        el("fpdm", dev.inv[first].fpdm);
        put("<fpzs>%d</fpzs></returnitem>", n);
    }
    put("</returndata>");
    return finish(0, out, size, 1);
}

/* Result of the uploads: uploaded invoices are accepted; <fpdm>/<fphm> in the request pick one. */
int fpscjg_dzfp(const char *nsrsbh, const char *skpbh, const char *skppin, const char *capin, const char *svrIp,
                const char *svrPort, const char *inXml, char *out, int *size)
{
    const char *x = inXml ? inXml : "";
    char dm[32], hm[32];
    int code, n = 0;
    begin();
    if ((code = check(nsrsbh, skpbh, skppin, capin)) || (code = disc(x))) return fail(code, out, size);
    tagval(x, "fpdm", dm, sizeof dm); tagval(x, "fphm", hm, sizeof hm);
    if (*dm && *hm && !find(dm, hm)) return fail(2004, out, size);
    record(svrIp, svrPort);
    head(0, "查询成功");
    el("taxdiscno", dev.skpbh);
    put("<result>");
    for (int i = 0; i < dev.ninv; i++) {
        Invoice *v = &dev.inv[i];
        if (*dm && *hm ? (strcmp(v->fpdm, dm) || strcmp(v->fphm, hm)) : v->sczt != 1) continue;
        if (v->sczt == 1) v->sczt = 2;
        put("<returnitem>"); el("fpdm", v->fpdm); el("fphm", v->fphm);
        put("<sczt>%d</sczt>", v->sczt);
        el("scjg", v->sczt == 2 ? "上传成功" : "未上传");
        put("</returnitem>");
        n++;
    }
    put("</result><fpzs>%d</fpzs></returndata>", n);
    return finish(0, out, size, 1);
}

/* Reports the totals of the invoices not yet reported; every invoice must be uploaded first. */
int sjcb_dzfp(const char *nsrsbh, const char *skpbh, const char *skppin, const char *capin, const char *svrIp,
              const char *svrPort, const char *inXml, char *out, int *size)
{
    long zje = 0, zse = 0, fje = 0, fse = 0;
    int code, zfs = 0, ffs = 0;
    char t[24];
    begin();
    if ((code = check(nsrsbh, skpbh, skppin, capin)) || (code = disc(inXml ? inXml : ""))) return fail(code, out, size);
    for (int i = 0; i < dev.ninv; i++) if (!dev.inv[i].sczt) return fail(2009, out, size);
    for (int i = 0; i < dev.ninv; i++) {
        Invoice *v = &dev.inv[i];
        if (v->cbbz) continue;
        v->cbbz = 1;
        if (v->kplx[0] == '1') { ffs++; fje += v->hjje; fse += v->hjse; }
        else { zfs++; zje += v->hjje; zse += v->hjse; }
    }
    now(t, "%Y-%m-%d %H:%M:%S");
    setf(dev.csrq, t, 24);
    dev.cbzt = 1;
    record(svrIp, svrPort);
    head(0, "抄报成功");
    el("taxdiscno", dev.skpbh);
    put("<invoicedata><zsfs>%d</zsfs>", zfs); elm("zsje", zje); elm("zsse", zse);
    put("<fsfs>%d</fsfs>", ffs); elm("fsje", fje); elm("fsse", fse);
    el("csrq", dev.csrq);
    put("</invoicedata></returndata>");
    return finish(0, out, size, 1);
}

/* Writes back the monitoring data after a report: lock date <scjzrq> (default the 15th of next month), <lxxe>. */
int jkfx_dzfp(const char *nsrsbh, const char *skpbh, const char *skppin, const char *capin, const char *svrIp,
              const char *svrPort, const char *inXml, char *out, int *size)
{
    const char *x = inXml ? inXml : "";
    char d[32], t[24];
    int code;
    begin();
    if ((code = check(nsrsbh, skpbh, skppin, capin)) || (code = disc(x))) return fail(code, out, size);
    if (!dev.cbzt) return fail(2010, out, size);
    if (tagval(x, "scjzrq", d, sizeof d) && *d) {
        setf(dev.scjzrq, d, 16);
    } else {
        time_t now_t = time(NULL);
        struct tm tm = *localtime(&now_t);
        tm.tm_mon += 1; tm.tm_mday = 15;
        mktime(&tm);
        strftime(dev.scjzrq, sizeof dev.scjzrq, "%Y-%m-%d", &tm);
    }
    if (tagval(x, "lxxe", d, sizeof d) && *d) dev.lxxe = cents(d);
    now(t, "%Y-%m-%d %H:%M:%S");
    setf(dev.hxrq, t, 24);
    dev.cbzt = 0;
    record(svrIp, svrPort);
    head(0, "监控数据回写成功");
    el("taxdiscno", dev.skpbh);
    put("<result>0</result>");
    el("scjzrq", dev.scjzrq); elm("lxxe", dev.lxxe); el("lxsx", dev.lxsx); el("hxrq", dev.hxrq);
    put("</returndata>");
    return finish(0, out, size, 1);
}
