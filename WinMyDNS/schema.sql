-- WinMyDNS database (MariaDB). Load it as root:  mysql < WinMyDNS/schema.sql
-- ActivityLogger's default connection string names this database and user.

CREATE DATABASE IF NOT EXISTS winmydns;
CREATE USER IF NOT EXISTS 'winmydns'@'localhost' IDENTIFIED BY 'winmydns';
GRANT ALL PRIVILEGES ON winmydns.* TO 'winmydns'@'localhost';
USE winmydns;

-- Host entries (ZoneImporter)
CREATE TABLE IF NOT EXISTS dns (
  dns_id INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
  zone_id INT NOT NULL DEFAULT 0,
  host VARCHAR(255) NOT NULL DEFAULT ''
);

-- Records, one row each, with their zone's SOA (the admin's export, the start steps, the CDN counters)
CREATE TABLE IF NOT EXISTS mydns (
  id INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
  ns VARCHAR(255) NOT NULL DEFAULT '',
  soadomain VARCHAR(255) NOT NULL DEFAULT '',
  serial INT UNSIGNED NOT NULL DEFAULT 1,
  refresh INT UNSIGNED NOT NULL DEFAULT 28800,
  retry INT UNSIGNED NOT NULL DEFAULT 7200,
  expire INT UNSIGNED NOT NULL DEFAULT 604800,
  minimum INT UNSIGNED NOT NULL DEFAULT 86400,
  ttl INT UNSIGNED NOT NULL DEFAULT 86400,
  domain VARCHAR(255) NOT NULL DEFAULT '',
  type VARCHAR(8) NOT NULL DEFAULT 'A',
  data VARCHAR(255) NOT NULL DEFAULT '',
  aux INT UNSIGNED NOT NULL DEFAULT 0,
  count_id INT NOT NULL DEFAULT 0,
  currenttime DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP,
  nodeid INT NOT NULL DEFAULT 0,
  State VARCHAR(8) NOT NULL DEFAULT 'ON',
  cdngetdata INT NOT NULL DEFAULT 0,
  bytes BIGINT NOT NULL DEFAULT 0,
  hits BIGINT NOT NULL DEFAULT 0
);

-- CDN (LoadCdnDomains, LogStatus)
CREATE TABLE IF NOT EXISTS CDN_CDN (
  id INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
  realip VARCHAR(64) NOT NULL DEFAULT ''
);
CREATE TABLE IF NOT EXISTS cdn_cdn_domains (
  id INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
  cdnid INT NOT NULL DEFAULT 0,
  domainname VARCHAR(255) NOT NULL DEFAULT ''
);
CREATE TABLE IF NOT EXISTS cdn_nodes (
  id INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
  ip VARCHAR(64) NOT NULL DEFAULT '',
  netid INT NOT NULL DEFAULT 0,
  next_nodeid INT NOT NULL DEFAULT 0
);
CREATE TABLE IF NOT EXISTS cdn_cdn_nodes (
  cdnid INT NOT NULL,
  nodeid INT NOT NULL,
  PRIMARY KEY (cdnid, nodeid)
);
CREATE TABLE IF NOT EXISTS cdn_cdn_nodetraffic (
  nodeid INT NOT NULL PRIMARY KEY,
  bytes BIGINT NOT NULL DEFAULT 0,
  hits BIGINT NOT NULL DEFAULT 0
);
-- LoadCdnDomains names these tables in capitals; table names are case-sensitive on Linux.
CREATE OR REPLACE VIEW CDN_CDN_Domains AS SELECT * FROM cdn_cdn_domains;
CREATE OR REPLACE VIEW CDN_Nodes AS SELECT * FROM cdn_nodes;
CREATE OR REPLACE VIEW CDN_CDN_Nodes AS SELECT * FROM cdn_cdn_nodes;
