-- RDP Shield database, created by the service at its first start
CREATE TABLE log (
    log_id INTEGER PRIMARY KEY AUTOINCREMENT,
    log_timestamp DATETIME NOT NULL,
    log_type INTEGER NOT NULL,
    message TEXT,
    ip_address TEXT,
    username TEXT,
    country_code TEXT
);
CREATE INDEX log_ip_address ON log (ip_address, log_type, log_timestamp);

CREATE TABLE blacklisted_ip (
    id INTEGER PRIMARY KEY AUTOINCREMENT,
    ip_address TEXT NOT NULL,
    update_timestamp DATETIME NOT NULL,
    country_code TEXT
);

CREATE TABLE whitelisted_ip (
    id INTEGER PRIMARY KEY AUTOINCREMENT,
    ip_address TEXT NOT NULL
);

-- countries whose address ranges the firewall blocks
CREATE TABLE blocked_location (
    id INTEGER PRIMARY KEY AUTOINCREMENT,
    country_code TEXT NOT NULL
);

-- country ranges: ip_from/ip_to as numbers for lookups, start_ip/end_ip dotted for the firewall
CREATE TABLE ip_iptodomain (
    id INTEGER PRIMARY KEY AUTOINCREMENT,
    ip_from INTEGER NOT NULL,
    ip_to INTEGER NOT NULL,
    start_ip TEXT NOT NULL,
    end_ip TEXT NOT NULL,
    country_code TEXT NOT NULL,
    country_name TEXT
);
CREATE INDEX ip_iptodomain_range ON ip_iptodomain (ip_from, ip_to);
