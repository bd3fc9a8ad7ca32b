-- 系统设置（Alritec.Fwkp.Xtsz）的本机表；ParaSetBLL、TaxEntityBLL 打开数据库时建立缺少的表。
-- 企业信息：一行一个企业编号（金税卡税号）
CREATE TABLE IF NOT EXISTS QYXX (
    QYBH TEXT PRIMARY KEY,
    QYMC TEXT,
    YYDZ TEXT,
    DHHM TEXT,
    YHZH TEXT
);
-- 用户：口令为 MD5_Crypt 的散列；GLYBZ 1 为管理员
CREATE TABLE IF NOT EXISTS YHXX (
    YHMC TEXT PRIMARY KEY,
    YHMM TEXT NOT NULL,
    GLYBZ INTEGER NOT NULL DEFAULT 0
);
