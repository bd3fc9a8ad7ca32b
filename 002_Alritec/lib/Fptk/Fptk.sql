-- 发票填开（Alritec.Fwkp.Fptk）以明文语句读写的本机表；FptkDb.Open 打开数据库时建立缺少的表。
-- 优惠政策编码及其适用税率（slvs 如 "3%,5%"，空为不限）
CREATE TABLE IF NOT EXISTS fplxyhsl (
    yhzc_code TEXT,
    yhzc_mc TEXT,
    slvs TEXT
);
-- 购方历史：开票时保存的购买方信息
CREATE TABLE IF NOT EXISTS History_Gfs (
    Name TEXT,
    Taxcode TEXT,
    Phone TEXT,
    Address TEXT,
    Bank_Name TEXT,
    Bank_Account TEXT,
    Bank_Account_No TEXT,
    Email TEXT,
    Is_Hide TEXT
);
-- 机动车：单位编码与所属机器、发票类型、识别号
CREATE TABLE IF NOT EXISTS GX_SJGXBMB (
    FKID TEXT,
    GX_SJGXBMB_FKID TEXT,
    DWDM TEXT,
    IP TEXT,
    JQBH TEXT,
    FPLX_DM TEXT,
    SJSBH TEXT
);
-- 机动车：设备分类（上级机关 IP、机器分类编号对应的设备号）
CREATE TABLE IF NOT EXISTS SBFLB (
    SBH TEXT,
    SJGWBH_IP TEXT,
    JQFLBH TEXT,
    KR_FPLX INTEGER,
    KR_FPLXSBZKXXB_FKID TEXT
);
-- 机动车：发票类型设备识别号（SJSBH 如 "#;A001,B002"）
CREATE TABLE IF NOT EXISTS GX_FPLXSBZKXXB (
    FKID TEXT,
    SJSBH TEXT
);
-- 货运：费用项目（jc 为以 + 连接的简称，hsbz 含税标志，kce 扣除额）
CREATE TABLE IF NOT EXISTS BV_FYXM (
    fplx INTEGER,
    fyxmh TEXT,
    xh INTEGER,
    jsmc TEXT,
    jc TEXT,
    fjsmc TEXT,
    hsbz TEXT,
    kce TEXT
);
