-- SpideTools database: the catalogue of standards, users' VIP terms and purchases.
-- Applied as MariaDB's root: mariadb < src/schema.sql
CREATE DATABASE IF NOT EXISTS spidetools CHARACTER SET utf8mb4 COLLATE utf8mb4_unicode_ci;
CREATE USER IF NOT EXISTS 'spidetools'@'localhost' IDENTIFIED BY 'spidetools';
GRANT ALL PRIVILEGES ON spidetools.* TO 'spidetools'@'localhost';
USE spidetools;

CREATE TABLE IF NOT EXISTS pdfbook (
    biaoji TEXT NOT NULL,
    Book_Name_Ch_Ex TEXT NOT NULL,
    名称 TEXT NOT NULL,
    Publish_Date_Ex TEXT NOT NULL,
    实施日期 TEXT NOT NULL,
    废止日期 TEXT NOT NULL,
    是否现行 TEXT NOT NULL
);

CREATE TABLE IF NOT EXISTS user (
    biosid VARCHAR(64) NOT NULL,
    vipenddate DATETIME NOT NULL
);

CREATE TABLE IF NOT EXISTS user_approved (
    bioid VARCHAR(64) NOT NULL,
    biaoji VARCHAR(255) NOT NULL,
    vip TINYINT NOT NULL DEFAULT 0,
    vippagenumber INT NOT NULL DEFAULT 0,
    vipcanpage INT NOT NULL DEFAULT 1
);

CREATE TABLE IF NOT EXISTS vip_user (
    cpuid VARCHAR(64) NOT NULL,
    endtime DATETIME NOT NULL
);
