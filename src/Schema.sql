-- Application tables (SQLite). One table per class of InovarDal.IdentOrmModel, plus the settings.
CREATE TABLE candidatura (
    Id INTEGER PRIMARY KEY AUTOINCREMENT,
    NumeroDeInscricao INTEGER NOT NULL DEFAULT 0,
    Data TEXT NOT NULL,
    AnoLetivo INTEGER NOT NULL DEFAULT 0,
    AnoLetivoDestino INTEGER NOT NULL DEFAULT 0,
    AnoEscolarDestino INTEGER NOT NULL DEFAULT 0,
    Estado INTEGER NOT NULL DEFAULT 0,
    DataAlteracaoEstado TEXT,
    IdSubEstado INTEGER,
    DataAlteracaoSubEstado TEXT,
    Nome TEXT,
    DataNascimento TEXT,
    Nif TEXT,
    NomeEE TEXT,
    NifEE TEXT,
    EmailComunicacoes TEXT,
    NaIdentificacao INTEGER NOT NULL DEFAULT 0,
    Nota TEXT,
    Validada INTEGER NOT NULL DEFAULT 0,
    Pontuacao REAL,
    Observacoes TEXT,
    ObservacoesGestao TEXT,
    CreatedBy TEXT, CreatedOn TEXT, ModifiedBy TEXT, ModifiedOn TEXT
);

CREATE TABLE CandidaturaResposta (
    Id INTEGER PRIMARY KEY AUTOINCREMENT,
    IdCandidatura INTEGER NOT NULL REFERENCES candidatura(Id) DEFERRABLE INITIALLY DEFERRED,
    IdFormulario INTEGER NOT NULL DEFAULT 0,
    IdPergunta TEXT NOT NULL,
    Resposta TEXT,
    Pontuacao REAL,
    PontuacaoValidada INTEGER NOT NULL DEFAULT 0,
    CreatedBy TEXT, CreatedOn TEXT, ModifiedBy TEXT, ModifiedOn TEXT
);

CREATE TABLE CandidaturaFormulario (
    Id INTEGER PRIMARY KEY AUTOINCREMENT,
    IdCandidatura INTEGER NOT NULL REFERENCES candidatura(Id) DEFERRABLE INITIALLY DEFERRED,
    IdFormulario INTEGER NOT NULL,
    TipoFormulario INTEGER NOT NULL DEFAULT 0,
    Data TEXT NOT NULL
);

CREATE TABLE CandidaturasComunicacao (
    Id INTEGER PRIMARY KEY AUTOINCREMENT,
    IdCandidatura INTEGER NOT NULL REFERENCES candidatura(Id) DEFERRABLE INITIALLY DEFERRED,
    IdFormulario INTEGER,
    Assunto TEXT,
    DataEnvio TEXT NOT NULL,
    Estado INTEGER NOT NULL DEFAULT 0
);

CREATE TABLE CandidaturasComunicacaoTemplate (
    Id INTEGER PRIMARY KEY AUTOINCREMENT,
    Nome TEXT,
    Assunto TEXT,
    Texto TEXT,
    Tipo INTEGER NOT NULL DEFAULT 0,
    Oficial INTEGER NOT NULL DEFAULT 0,
    IdFormulario INTEGER,
    AnoLetivo INTEGER
);

CREATE TABLE CandidaturasConfigFormulario (
    Id INTEGER PRIMARY KEY AUTOINCREMENT,
    Titulo TEXT,
    AnoLetivo INTEGER NOT NULL DEFAULT 0,
    Tipo INTEGER NOT NULL DEFAULT 0,
    SubTipo INTEGER NOT NULL DEFAULT 0,
    IdSubEstado INTEGER,
    Json TEXT
);

CREATE TABLE CandidaturasSubEstadoConfig (
    Id INTEGER PRIMARY KEY AUTOINCREMENT,
    Nome TEXT NOT NULL,
    Estado INTEGER NOT NULL,
    Ativo INTEGER NOT NULL DEFAULT 1
);

CREATE TABLE CandidaturasHistorico (
    Id INTEGER PRIMARY KEY AUTOINCREMENT,
    IdCandidatura INTEGER NOT NULL REFERENCES candidatura(Id) DEFERRABLE INITIALLY DEFERRED,
    Data TEXT NOT NULL,
    AnoLetivoDestino INTEGER NOT NULL DEFAULT 0,
    AnoEscolarDestino INTEGER NOT NULL DEFAULT 0,
    Estado INTEGER NOT NULL,
    CreatedBy TEXT, CreatedOn TEXT, ModifiedBy TEXT, ModifiedOn TEXT
);

CREATE TABLE CandidaturasPagamento (
    Id INTEGER PRIMARY KEY AUTOINCREMENT,
    IdCandidatura INTEGER NOT NULL REFERENCES candidatura(Id) DEFERRABLE INITIALLY DEFERRED,
    Data TEXT NOT NULL,
    Valor NUMERIC NOT NULL DEFAULT 0,
    Tipo INTEGER NOT NULL DEFAULT 0,
    IdDocumento INTEGER NOT NULL DEFAULT 0,
    CreatedBy TEXT, CreatedOn TEXT, ModifiedBy TEXT, ModifiedOn TEXT
);

-- Settings: one row. The list and e-mail account columns hold JSON.
CREATE TABLE CandidaturasConfig (
    ValorPreInscricao NUMERIC NOT NULL DEFAULT 0,
    PrazoDiasPagamento INTEGER NOT NULL DEFAULT 5,
    PrazoDiasResponder INTEGER NOT NULL DEFAULT 0,
    TotalAnosLetivos INTEGER NOT NULL DEFAULT 0,
    AdmissaoMesDia TEXT,
    IdsAnosEscolares TEXT,
    ContaEmail TEXT,
    ModoAvancado INTEGER NOT NULL DEFAULT 0,
    FilhoFuncionarioNaoPaga INTEGER NOT NULL DEFAULT 0,
    FaturacaoProvider INTEGER NOT NULL DEFAULT 0
);

-- The school's year levels.
CREATE TABLE AnoEscolar (
    Id INTEGER PRIMARY KEY,
    Nome TEXT NOT NULL
);

-- National reference tables: postal codes, districts, municipalities, parishes and the lists that
-- the forms offer (nationality, schooling, employment, profession, kinship).
CREATE TABLE T_Codigos_Postais (Id INTEGER PRIMARY KEY AUTOINCREMENT, Codigo TEXT NOT NULL);
CREATE TABLE Distritos_Misi (Pk_DistritosMISI INTEGER PRIMARY KEY AUTOINCREMENT, CodDist TEXT, Distrito TEXT NOT NULL);
CREATE TABLE Concelhos_Misi (Pk_ConcelhosMISI INTEGER PRIMARY KEY AUTOINCREMENT, CodConc TEXT, Concelho TEXT NOT NULL);
CREATE TABLE Freguesias_Misi (
    Pk_FreguesiasMISI INTEGER PRIMARY KEY AUTOINCREMENT,
    Fk_ConcelhosMISI INTEGER REFERENCES Concelhos_Misi(Pk_ConcelhosMISI),
    CodFreg TEXT,
    Freguesia TEXT NOT NULL,
    Observacoes TEXT NOT NULL DEFAULT ''
);
CREATE TABLE Nacionalidade_Misi (Pk_NacionalidadeMISI INTEGER PRIMARY KEY AUTOINCREMENT, Nacionalidade TEXT NOT NULL);
CREATE TABLE FormacaoAcademica_Misi (Pk_FormacaoAcademicaMISI INTEGER PRIMARY KEY AUTOINCREMENT, FormacaoAcademica TEXT NOT NULL);
CREATE TABLE SituacaoEmprego_Misi (Pk_SituacaoEmpregoMISI INTEGER PRIMARY KEY AUTOINCREMENT, SituacaoEmp TEXT NOT NULL);
CREATE TABLE Profissao_Misi (Pk_ProfissaoMISI INTEGER PRIMARY KEY AUTOINCREMENT, Profissao TEXT NOT NULL);
CREATE TABLE Parentesco_Misi (Pk_ParentescoMISI INTEGER PRIMARY KEY AUTOINCREMENT, Parentesco TEXT NOT NULL);

CREATE TABLE Escola (
    Id INTEGER PRIMARY KEY,
    NomeImpressao TEXT,
    EntidadeMB TEXT
);

CREATE TABLE Faturas (
    Id INTEGER PRIMARY KEY AUTOINCREMENT,
    Numero TEXT NOT NULL,
    Emissor TEXT NOT NULL,
    IdCandidatura INTEGER NOT NULL,
    Nome TEXT, Nif TEXT, Morada TEXT, CodigoPostal TEXT, Localidade TEXT, Email TEXT,
    Valor NUMERIC NOT NULL,
    Data TEXT NOT NULL
);

CREATE TABLE Feriados (
    Id INTEGER PRIMARY KEY AUTOINCREMENT,
    AnoLetivo INTEGER NOT NULL,
    Data TEXT NOT NULL,
    Descricao TEXT
);

CREATE TABLE IdentAluno (
    Pk_IdentAluno INTEGER PRIMARY KEY AUTOINCREMENT,
    NumeroProcesso INTEGER NOT NULL DEFAULT 0,
    NFiscal INTEGER NOT NULL DEFAULT 0,
    Fk_Escola INTEGER NOT NULL DEFAULT 0,
    Id_Codigo_Postal INTEGER NOT NULL DEFAULT 0,
    Id_Freguesia_Residencia INTEGER NOT NULL DEFAULT 0,
    Id_Naturalidade INTEGER NOT NULL DEFAULT 0,
    Id_NaturalidadePais INTEGER NOT NULL DEFAULT 0,
    Id_Nacionalidade INTEGER NOT NULL DEFAULT 0,
    Id_TipoDocIdent INTEGER NOT NULL DEFAULT 0,
    SubsidioEntidade INTEGER NOT NULL DEFAULT 0,
    NFiscalMAE INTEGER NOT NULL DEFAULT 0,
    IdTipoDocMae INTEGER NOT NULL DEFAULT 0,
    Id_Naturalidade_Mae INTEGER NOT NULL DEFAULT 0,
    Id_Nacionalidade_Mae INTEGER NOT NULL DEFAULT 0,
    Codigo_Nivel_Mae INTEGER NOT NULL DEFAULT 0,
    Id_SituacaoEmp_Mae INTEGER NOT NULL DEFAULT 0,
    Codigo_Socio_Mae INTEGER NOT NULL DEFAULT 0,
    NFiscalPAI INTEGER NOT NULL DEFAULT 0,
    IdTipoDocPai INTEGER NOT NULL DEFAULT 0,
    Id_Naturalidade_Pai INTEGER NOT NULL DEFAULT 0,
    Id_Nacionalidade_Pai INTEGER NOT NULL DEFAULT 0,
    Codigo_Nivel_Pai INTEGER NOT NULL DEFAULT 0,
    Id_SituacaoEmp_Pai INTEGER NOT NULL DEFAULT 0,
    Codigo_Socio_Pai INTEGER NOT NULL DEFAULT 0,
    Nome TEXT,
    Sexo TEXT,
    Residencia TEXT,
    OutroDocIdent TEXT,
    SubsidioNumero TEXT,
    N_Benef TEXT,
    TELEFONE1 TEXT,
    TELEFONE2 TEXT,
    TELEFONE3 TEXT,
    Telemovel TEXT,
    Email TEXT,
    Mae TEXT,
    MoradaMae TEXT,
    NissMae TEXT,
    SnsMae TEXT,
    DocIdent_Mae TEXT,
    Email_Mae TEXT,
    Telemovel_Mae TEXT,
    EntidadeEmpregadoraMae TEXT,
    CP4Mae TEXT,
    CP3Mae TEXT,
    CPLocalidadeMae TEXT,
    Pai TEXT,
    MoradaPai TEXT,
    NissPai TEXT,
    SnsPai TEXT,
    DocIdent_Pai TEXT,
    Email_Pai TEXT,
    Telemovel_Pai TEXT,
    EntidadeEmpregadoraPai TEXT,
    CP4Pai TEXT,
    CP3Pai TEXT,
    CPLocalidadePai TEXT,
    Nascimento TEXT,
    ValidadeDocIdent TEXT,
    DataNascimento_Mae TEXT,
    DataNascimento_Pai TEXT
);

CREATE TABLE AlunoDocumento (
    Id INTEGER PRIMARY KEY AUTOINCREMENT,
    IdAluno INTEGER NOT NULL REFERENCES IdentAluno (Pk_IdentAluno),
    Data TEXT NOT NULL,
    Tipo TEXT,
    Nome TEXT,
    Ficheiro TEXT,
    Conteudo BLOB,
    CriadoPor TEXT
);

CREATE TABLE AlunoTurma (
    IdAluno INTEGER NOT NULL REFERENCES IdentAluno (Pk_IdentAluno),
    AnoLetivo INTEGER NOT NULL,
    Ano TEXT,
    Turma TEXT
);
