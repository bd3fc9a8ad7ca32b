-- Tables of the invoice-volume plug-in in the host's database (Host.db).
CREATE TABLE IF NOT EXISTS WebApplyAddressConfigTable (
    Id INTEGER PRIMARY KEY AUTOINCREMENT,
    receiverName TEXT NOT NULL DEFAULT '',
    postcode TEXT NOT NULL DEFAULT '',
    address TEXT NOT NULL DEFAULT '',
    landline TEXT NOT NULL DEFAULT '',
    cellphone TEXT NOT NULL DEFAULT '',
    memo TEXT NOT NULL DEFAULT '',
    isSyn INTEGER NOT NULL DEFAULT 0,
    isDefault INTEGER NOT NULL DEFAULT 0
);
