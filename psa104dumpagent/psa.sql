-- The panel database (psa) as far as the dump agent reads it.
CREATE TABLE clients (
    id INT UNSIGNED NOT NULL AUTO_INCREMENT PRIMARY KEY,
    login VARCHAR(255) NOT NULL UNIQUE,
    type ENUM('admin', 'reseller', 'client') NOT NULL,
    parent_id INT UNSIGNED NOT NULL DEFAULT 0,
    perm_id INT UNSIGNED NULL
);

CREATE TABLE Permissions (
    id INT UNSIGNED NOT NULL,
    permission VARCHAR(255) NOT NULL,
    value VARCHAR(255) NOT NULL,
    PRIMARY KEY (id, permission)
);

CREATE TABLE misc (
    param VARCHAR(255) NOT NULL PRIMARY KEY,
    val VARCHAR(255) NULL
);

-- A site has the id of its subscription in webspace_id; a subscription has 0.
CREATE TABLE domains (
    id INT UNSIGNED NOT NULL AUTO_INCREMENT PRIMARY KEY,
    name VARCHAR(255) NOT NULL UNIQUE,
    displayName VARCHAR(255) NOT NULL,
    cl_id INT UNSIGNED NOT NULL,
    webspace_id INT UNSIGNED NOT NULL DEFAULT 0,
    parentDomainId INT UNSIGNED NOT NULL DEFAULT 0
);

CREATE TABLE dom_param (
    dom_id INT UNSIGNED NOT NULL,
    param VARCHAR(255) NOT NULL,
    val VARCHAR(255) NULL,
    PRIMARY KEY (dom_id, param)
);

CREATE TABLE hosting (
    dom_id INT UNSIGNED NOT NULL PRIMARY KEY,
    webdeploy ENUM('false', 'true') NOT NULL DEFAULT 'false'
);

-- Bytes used by each kind of content of a domain.
CREATE TABLE disk_usage (
    dom_id INT UNSIGNED NOT NULL PRIMARY KEY,
    mailboxes BIGINT NOT NULL DEFAULT 0,
    maillists BIGINT NOT NULL DEFAULT 0,
    mysql_dbases BIGINT NOT NULL DEFAULT 0,
    mssql_dbases BIGINT NOT NULL DEFAULT 0,
    httpdocs BIGINT NOT NULL DEFAULT 0,
    httpsdocs BIGINT NOT NULL DEFAULT 0,
    subdomains BIGINT NOT NULL DEFAULT 0,
    web_users BIGINT NOT NULL DEFAULT 0,
    anonftp BIGINT NOT NULL DEFAULT 0,
    webapps BIGINT NOT NULL DEFAULT 0
);

CREATE TABLE Subscriptions (
    id INT UNSIGNED NOT NULL AUTO_INCREMENT PRIMARY KEY,
    object_id INT UNSIGNED NOT NULL,
    object_type VARCHAR(32) NOT NULL
);

CREATE TABLE SubscriptionProperties (
    subscription_id INT UNSIGNED NOT NULL,
    name VARCHAR(255) NOT NULL,
    value VARCHAR(255) NULL,
    PRIMARY KEY (subscription_id, name)
);

CREATE TABLE Notes (
    id INT UNSIGNED NOT NULL AUTO_INCREMENT PRIMARY KEY,
    `text` TEXT NULL
);

CREATE TABLE PhpSettings (
    id INT UNSIGNED NOT NULL AUTO_INCREMENT PRIMARY KEY,
    noteId INT UNSIGNED NULL
);

CREATE TABLE PhpSettingsParameters (
    id INT UNSIGNED NOT NULL,
    name VARCHAR(255) NOT NULL,
    value TEXT NULL,
    PRIMARY KEY (id, name)
);

CREATE TABLE Templates (
    id INT UNSIGNED NOT NULL AUTO_INCREMENT PRIMARY KEY,
    name VARCHAR(255) NOT NULL,
    type ENUM('service_template', 'service_template_addon', 'reseller_template') NOT NULL,
    owner_id INT UNSIGNED NOT NULL
);

CREATE TABLE TmplData (
    tmpl_id INT UNSIGNED NOT NULL,
    element VARCHAR(255) NOT NULL,
    value VARCHAR(255) NULL,
    PRIMARY KEY (tmpl_id, element)
);

CREATE TABLE smb_roles (
    id INT UNSIGNED NOT NULL AUTO_INCREMENT PRIMARY KEY,
    name VARCHAR(255) NOT NULL,
    subscriptionDomainId INT UNSIGNED NOT NULL,
    isBuiltIn ENUM('false', 'true') NOT NULL DEFAULT 'false'
);

CREATE TABLE smb_users (
    id INT UNSIGNED NOT NULL AUTO_INCREMENT PRIMARY KEY,
    login VARCHAR(255) NOT NULL UNIQUE,
    roleId INT UNSIGNED NOT NULL,
    subscriptionDomainId INT UNSIGNED NOT NULL
);
